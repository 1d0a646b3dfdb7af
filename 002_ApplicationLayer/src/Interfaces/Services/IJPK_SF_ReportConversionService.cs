/*
 * Converts report documents by version and XSLT pairs; Convert may take the pairs explicitly, and
 * GetConversions lists those for a report.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PrilaDex.JPK_SF.Interfaces.Services
{
    public interface IJPK_SF_ReportConversionService
    {
        XDocument Convert(XDocument report, List<JPK_SF_ReportConversion> conversions = null);

        List<JPK_SF_ReportConversion> GetConversions(XDocument report);

        bool IsReportInHighestAvailableVersion(XDocument report);

        bool IsConversionAvailable(XDocument report);
    }
}
