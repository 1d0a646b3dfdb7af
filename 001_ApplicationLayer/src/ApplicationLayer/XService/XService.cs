/*
 * Stores the factory that derived services query, typed dynamic so calls on it bind at run time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PrilaDex.JPK.ApplicationLayer.XService
{
    public class XService
    {
        public XService(object factory)
        {
            // Rejecting null here keeps Factory non-null after construction.
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            Factory = factory;
        }

        protected dynamic Factory { get; set; }
    }
}
