/*
 * Report identification values plus amount presentation status, which
 * GetSchemaVersionForJpkReportIdent takes to resolve a schema version.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class JPK_SF_ReportIdent
    {
        public string KodSprawozdania { get; set; }

        public string WariantSprawozdania { get; set; }

        public string WersjaSchemy { get; set; }

        public string KodSystemowy { get; set; }

        public string RodzajJednostki { get; set; }

        public AmountPresentationStatus StatusPrezentacjiKwot { get; set; }
    }
}
