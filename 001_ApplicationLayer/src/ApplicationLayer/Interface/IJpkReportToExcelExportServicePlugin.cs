using System.IO;
using System.Xml;
using PrilaDex.JPK.ApplicationLayer.Domain;

namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    /// <summary>
    /// Eksport pliku XML raportu JPK jednego typu do Excel (rejestrowany w IServiceFactory pod nazwą typu raportu).
    /// </summary>
    public interface IJpkReportToExcelExportServicePlugin
    {
        ReportType SupportedReportType { get; }

        void ExportReportToExcel(XmlReader xmlReader, Stream xlsxStream);
    }
}
