/*
 * Picks an Excel export plugin from the service factory, keyed by the report type's name, and runs
 * it to turn the report XML into an XLSX stream. Every outcome is returned as an
 * ExcelExportResult: Canceled when the cancel flag is set, Success when the plugin runs, and Error
 * for any exception. Progress is reported at 50 and 100.
 */
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Interface;
using PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Services
{
    public class JpkReportToExcelExportService
        : IJpkReportToExcelExportService
    {
        #region Pola
       
        private readonly IServiceFactory _serviceFactory;

 #endregion

        #region Konstruktor
        public JpkReportToExcelExportService(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory;
        }

        #endregion

        #region Metody Publiczne
        public ExcelExportResult ExportJpkReportToExcel(JpkExportParams exportParams, XmlReader xmlReader, Stream xlsxStream, Action<int, string, MessageType> progress = null)
         
        {
            try
            {
                if (exportParams.CancelExportProces == true)
                {
                    return new ExcelExportResult(ExcelExportResult.Status.Canceled, null, null);
                }

                progress?.Invoke(50, "Generowanie pliku podglądu XLSX", MessageType.Information);

                var excelExportPlugin = _serviceFactory.Resolve<IJpkReportToExcelExportServicePlugin>(exportParams.Type.ToString());

                // The resolved plugin must also report the same SupportedReportType; otherwise the
                // branch below runs.
                if (excelExportPlugin != null && excelExportPlugin.SupportedReportType == exportParams.Type)
                {
                    excelExportPlugin.ExportReportToExcel(xmlReader, xlsxStream);
                    progress?.Invoke(100, "Pomyślnie wygenerowano plik podglądu XLSX", MessageType.Information);
                }
                else
                {
                    string errorText = $"Brak obsługi eksportu do Excel dla raportu o typie: {exportParams.Type}";
                    progress?.Invoke(100, errorText, MessageType.Error);
                    // This exception is caught below, so the caller receives two error progress
                    // calls at 100, this text and then the generic one, and an Error result
                    // carrying this message.
                    throw new NotSupportedException(errorText);
                }
                return new ExcelExportResult(ExcelExportResult.Status.Success, null, null);
            }
            catch (Exception ex)
            {

                progress?.Invoke(100, "Błąd podczas generowania pliku podglądu XLSX", MessageType.Error);

                return new ExcelExportResult(ExcelExportResult.Status.Error, ex.Message, ex);
            }
        }


        #endregion

    }
}
