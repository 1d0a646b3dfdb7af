/*
 * Gives the identifying data of a statement held in a loaded XML document.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using System.Xml.Linq;

namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    public interface IJPK_SF_ReportsRepository
    {
        JPK_SF_ReportIdent GetJpkReportIdent(XDocument xmlDoc);
    }
}
