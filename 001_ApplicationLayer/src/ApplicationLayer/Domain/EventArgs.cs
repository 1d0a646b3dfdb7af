/*
 * Holds a financial year as a begin and end date, plus event arguments that carry the
 * JpkReportRecord of an exported report.
 */
using PrilaDex.JPK.ApplicationLayer.Helpers;
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    #region Other

    public class JpkFinancialYear
    {
        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }


    }

    #region ReportExported
    public class ReportExportedEventArgs : EventArgs
    {
        #region Properties
        public JpkReportRecord Record { get; set; }
        #endregion
    }
    #endregion
    #endregion
}
