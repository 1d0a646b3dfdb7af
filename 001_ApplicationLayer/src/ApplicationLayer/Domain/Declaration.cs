/*
 * Carries one stored declaration: its identifier, name, template, period, approval, buffer and
 * correction flags, and last modification time. GetDescription reads these fields.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class Declaration
    {
        #region Properties

        public int Id { get; set; }
        public string Name { get; set; }
        public string Template { get; set; }
        public DateTime Period { get; set; }
        public DateTime ModificationDate { get; set; }
        public bool Approved { get; set; }
        public bool Buffer { get; set; }
        public bool Correction { get; set; }

        #endregion
    }
}
