/*
 * Carries the period, report type, types to show, help parameters, path and an optional system
 * name as public fields.
 */
namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class JpkParamsViewArgs
    {
        public DatePeriod period;
        public ReportTypeToShow show;
        public ReportType type;
        public HelpParams helpParams;
        public string path;

        /// <summary>
        /// Only the second constructor sets this field, so the first leaves it null.
        /// </summary>
        public string systemName;

        public JpkParamsViewArgs(DatePeriod period, ReportTypeToShow show, ReportType type, HelpParams helpParams, string path)
        {
            this.period = period;
            this.show = show;
            this.type = type;
            this.helpParams = helpParams;
            this.path = path;
        }

        public JpkParamsViewArgs(DatePeriod period, ReportTypeToShow show, ReportType type, HelpParams helpParams, string path, string systemName)
        {
            this.period = period;
            this.show = show;
            this.type = type;
            this.helpParams = helpParams;
            this.path = path;
            this.systemName = systemName;
        }
    }
}
