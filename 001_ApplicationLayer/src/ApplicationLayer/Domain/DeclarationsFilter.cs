/*
 * Holds the criteria for selecting declarations: report type, buffer flag, period, correction flag
 * and a declaration identifier.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class DeclarationsFilter
    {
        #region Properties
        public ReportType ReportType { get; set; }
        public bool Buffer { get; set; }
        public DateTime Period { get; set; }
        public bool Correction { get; set; }
        public int DeclarationId { get; set; }
        #endregion
    }
}
