/*
 * Holds a subject's contact details and natural-person identity data as settable properties.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class JpkSubjectData
    {
        public string Telephone { get; set; }
        public string Email { get; set; }
        public bool IsNaturalPerson { get; set; }
        public string NaturalPersonFirstName { get; set; }
        public string NaturalPersonSurname { get; set; }
        /// <summary>
        /// If this is never set, it keeps DateTime's default, 0001-01-01.
        /// </summary>
        public DateTime NaturalPersonBirthDate { get; set; }
    }
}
