using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Parametry eksportu JPK_KR_PD: okres raportu oraz rok obrotowy i rok podatkowy.
    /// </summary>
    public class JpkKrPdExportParams : JpkExportParams
    {
        public DateTime FiscalYearStartDate { get; set; }
        public DateTime FiscalYearEndDate { get; set; }
        public DateTime TaxYearStartDate { get; set; }
        public DateTime TaxYearEndDate { get; set; }

        public bool IsTaxYearDifferentFromFiscalYear
        {
            get { return TaxYearStartDate != FiscalYearStartDate || TaxYearEndDate != FiscalYearEndDate; }
        }
    }
}
