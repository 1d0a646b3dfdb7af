/*
 * Contract writing a report XML reader into an xlsx stream, with an optional progress callback
 * receiving a number, text and message type.
 */
using System;
using System.IO;
using System.Xml;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Domain;

namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    public interface IJpkReportToExcelExportService
    {
        ExcelExportResult ExportJpkReportToExcel(JpkExportParams exportParams, XmlReader xmlReader, Stream xlsxStream, Action<int, string, MessageType> progress = null);
    }
}
