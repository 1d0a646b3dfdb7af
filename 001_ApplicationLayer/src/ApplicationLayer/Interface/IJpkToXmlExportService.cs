/*
 * Contract for producing a report. It checks settings and whether the period has documents, writes
 * XML to a caller-supplied stream, validates it and stores the record. It also exposes a
 * ReportExported event. The export, store and validate steps accept an optional progress callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Domain;

namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    public interface IJpkToXmlExportService
    {
        event EventHandler<ReportExportedEventArgs> ReportExported;

        JpkReportRecord ExportJpkReportToXml(JpkExportParams exportParams, Stream xmlStream, Action<int, string, MessageType> progress = null);

        void SaveReportInRDF(JpkReportRecord jpkReportRecord, Action<int, string, MessageType> progress = null);

        XmlValidationResult ValidateXml(JpkExportParams exportParams, StreamReader xmlStreamReader, Action<int, string, MessageType> progress = null);

        IList<(MessageType, string)> ValidateSettingsForJpkExport(JpkExportParams exportParams);

        bool HasDocumentsInPeriod(JpkExportParams exportParams);
    }
}
