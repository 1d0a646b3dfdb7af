/*
 * Export parameters for V7 reports. They add subject contact and natural-person data, held in one
 * SubjectData object, plus a CutMPPAttribute flag.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class JpkV7ExportParams : JpkExportParams
    {
        /// <summary>
        /// Initialized so that the forwarding properties below do not meet null unless SubjectData
        /// is later set to null.
        /// </summary>
        public JpkSubjectData SubjectData { get; set; } = new JpkSubjectData();
        public bool CutMPPAttribute { get; set; }

        /// <summary>
        /// These six properties read and write straight through to SubjectData, so assigning a new
        /// SubjectData changes what all of them return.
        /// </summary>
        public string Telephone { get => SubjectData.Telephone; set => SubjectData.Telephone = value; }
        public string Email { get => SubjectData.Email; set => SubjectData.Email = value; }
        public bool IsNaturalPerson { get => SubjectData.IsNaturalPerson; set => SubjectData.IsNaturalPerson = value; }
        public string NaturalPersonFirstName { get => SubjectData.NaturalPersonFirstName; set => SubjectData.NaturalPersonFirstName = value; }
        public string NaturalPersonSurname { get => SubjectData.NaturalPersonSurname; set => SubjectData.NaturalPersonSurname = value; }
        public DateTime NaturalPersonBirthDate { get => SubjectData.NaturalPersonBirthDate; set => SubjectData.NaturalPersonBirthDate = value; }
    }
}
