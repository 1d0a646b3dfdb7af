/*
 * Extension giving display text for an enum value, taken from its DescriptionAttribute or else
 * from the member name.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    public static class EnumDescriptionExtensions
    {
        /// <summary>
        /// Opis wartości wyliczenia z atrybutu [Description] (nazwa wartości, gdy brak)
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            // A flags combination or an undefined value has no single field name, so GetField
            // returns null; for example (SomeEnum)5 returns "5".
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? value.ToString();
        }
    }
}
