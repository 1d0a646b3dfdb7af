using System;
using System.Collections.Generic;
using System.IO;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Domain;

namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    /// <summary>
    /// Eksport raportu JPK jednego typu do XML (rejestrowany w IServiceFactory pod nazwą typu raportu).
    /// </summary>
    public interface IJpkToXmlExportServicePlugin
    {
        JpkReportRecord ExportJpkToXml(JpkExportParams exportParams, Stream stream, Action<int, string> progress);

        string GetXsdFilePath();

        IList<(MessageType messageType, string messageText)> ValidateSettingsForJpkExport(JpkExportParams exportParams);

        bool HasDocumentsInPeriod(JpkExportParams exportParams);
    }
}
