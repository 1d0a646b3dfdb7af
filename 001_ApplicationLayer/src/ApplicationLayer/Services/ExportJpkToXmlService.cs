/*
 * Exports JPK reports to XML files, handing the data-specific work to subscribers of its events.
 * ExportJpkReportToXml splits one parameter set per currency. ExportJpkReportsToXml keeps only the
 * sets a DetectData handler confirms, exports them and always reports the outcome through
 * Finalize. For each set, a SavingJPKReport handler may cancel it; otherwise a unique file name is
 * chosen and a container is made for the report type. LoadData handlers fill the container while
 * the file is open. A JpkReportRecord is then built from the written header and published through
 * SaveExported. With no DetectData subscriber, nothing matches and the status is NoData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using PrilaDex.JPK.ApplicationLayer.Interface;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Serializers.Models;

namespace PrilaDex.JPK.ApplicationLayer.Services
{
    public class ExportJpkToXmlService
    {
        /// <summary>
        /// Supplies the recent-schema preference used when building schema parameters, and the
        /// currency lists used to split WB and FA exports.
        /// </summary>
        private readonly IJpkParametersAttendant jpkParamsAttendant;

        public event EventHandler<FinalizeEventArgs> Finalize;

        public event EventHandler<LoadDataEventArgs> LoadData;

        public event EventHandler<SaveExportedEventArgs> SaveExported;

        /// <summary>
        /// Raised before each set is exported; a handler that sets CancelExportProces makes that
        /// set be skipped.
        /// </summary>
        public event EventHandler<JpkExportParams> SavingJPKReport;

        /// <summary>
        /// Handlers set Detected on the arguments to admit a parameter set for export.
        /// </summary>
        public event EventHandler<DetectDataEventArgs> DetectData;

        public event EventHandler<WaitInfoEventArgs> WaitInfo;

        public ExportJpkToXmlService(IJpkParametersAttendant attendant)
        {
            this.jpkParamsAttendant = attendant;
        }

        /// <summary>
        /// Returns null for no data, silent no data or failure; otherwise it returns the records of
        /// the sets actually written. canceledExport is true if any set was skipped, but the
        /// records of the other sets are still returned.
        /// </summary>
        public IList<JpkReportRecord> ExportJpkReportsToXml(IEnumerable<JpkExportParams> exportParamsList,
            out bool canceledExport)
        {
            var finalizeEventArgs = new FinalizeEventArgs();
            canceledExport = false;
            IList<JpkReportRecord> records = null;
            try
            {
                var prms = this.GetMatchingParamsForExport(exportParamsList);
                // Only the first matching set decides the special no-data case and the folder
                // reported in Finalize.
                var jpkExportParams = prms.FirstOrDefault();
                if (jpkExportParams == null)
                {
                    // No data was found for export
                    finalizeEventArgs.Status = ExportStatus.NoData;
                }
                else if ((jpkExportParams.Type == ReportType.JPK_FAS || jpkExportParams.Type == ReportType.JPK_FAZ) &&
                         jpkExportParams.Magazyn.Equals("NoDataNO"))
                {
                    // Export does not include any data
                    finalizeEventArgs.Status = ExportStatus.SilentNoData;
                }
                else
                {
                    // Depending on the type of report to be exported, create and populate container
                    records = this.ExportJpkToXmlInt(prms, out canceledExport);
                    // On cancellation the status is not set to Completed and no folder is
                    // reported.
                    if (!canceledExport)
                    {
                        finalizeEventArgs.Status = ExportStatus.Completed;
                        finalizeEventArgs.Folder = jpkExportParams.Folder;
                    }
                }
                // The GUI flag is true for NoData, or when any input set asked for a GUI, whether
                // or not that set matched.
                finalizeEventArgs.ShowGUI = (finalizeEventArgs.Status == ExportStatus.NoData) ||
                                            (from p in exportParamsList
                                                where p.ShowGUI
                                                select p).Any<JpkExportParams>();
            }
            catch (Exception exception)
            {
                // Any exception, including those thrown by event handlers, is turned into a Failed
                // status and is not rethrown.
                finalizeEventArgs.Status = ExportStatus.Failed;
                finalizeEventArgs.Exception = exception;
            }
            finally
            {
                // Runs on every path: it hides the progress indicator and raises Finalize exactly
                // once.
                this.Progress(false, string.Empty);
                this.Finalize?.Invoke(this, finalizeEventArgs);
            }
            return records;
        }

        public string ExportJpkReportToXmlFile(JpkExportParams exportParams)
        {
            var jpkReportRecords = this.ExportJpkReportToXml(exportParams);
            // Returns an empty string when nothing was written; otherwise it returns the full
            // paths joined with ";".
            if (jpkReportRecords == null || !jpkReportRecords.Any<JpkReportRecord>())
            {
                return string.Empty;
            }
            return string.Join(";", from r in jpkReportRecords
                select r.FullFilePath);
        }

        public IList<JpkReportRecord> ExportJpkReportToXml(JpkExportParams exportParams)
        {
            var exportParamsList = this.MultiplyJpkExportParamsByCurrencies(exportParams);
            bool canceled;
            // The cancellation flag is discarded here; callers see only the records.
            return this.ExportJpkReportsToXml(exportParamsList, out canceled);
        }

        /// <summary>
        /// Goes straight to the per-set export, without DetectData filtering, the no-data checks or
        /// Finalize, so exceptions reach the caller.
        /// </summary>
        public string ExportJpkReportsToXmlFiles(IEnumerable<JpkExportParams> exportParamsList, out bool canceledExport)
        {
            var jpkReportRecords = this.ExportJpkToXmlInt(exportParamsList, out canceledExport);
            if (jpkReportRecords == null || !jpkReportRecords.Any<JpkReportRecord>())
            {
                return string.Empty;
            }
            return string.Join(";", from r in jpkReportRecords
                select r.FullFilePath);
        }

        /// <summary>
        /// Sets are exported in order. A cancelled set is skipped without stopping the loop, and
        /// each exported set gives one record in the returned list.
        /// </summary>
        private IList<JpkReportRecord> ExportJpkToXmlInt(IEnumerable<JpkExportParams> listParameters,
            out bool canceledExport)
        {
            var filePath = string.Empty;
            canceledExport = false;
            var records = new List<JpkReportRecord>();
            foreach (var parameters in listParameters)
            {
                this.SavingJPKReport?.Invoke(this, parameters);
                if (parameters.CancelExportProces)
                {
                    canceledExport = true;
                    continue;
                }
                filePath = this.OutputFileName(parameters);
                // Depending on the type of report to be exported, create and populate container
                var container = this.CreateDataContainer(parameters.Type, parameters.DataOd);
                this.ExportJpkToXmlFileInt(parameters, container,
                    filePath); // Performs structured data exported as an XML file
                var record = this.SaveJpkReportRecordToRepository(parameters, container,
                    filePath); // Storing information about data exported to the archive
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// Fails before any file is created when no container exists for the report type. The calls
        /// run in order: CollectBegin attaches the writer, Use applies the parameters, LoadData
        /// handlers supply the data, and CollectEnd finishes the document. All of this happens
        /// inside the using block, so the file is closed before the record is built. On any failure
        /// the partial file is deleted and the exception is rethrown.
        /// </summary>
        private void ExportJpkToXmlFileInt(JpkExportParams exportParams, ExportDataContainer container, string filePath)
        {
            this.Progress(exportParams.ShowGUI, "Eksport danych...");
            if (container == null)
            {
                throw new ArgumentNullException("container",
                    string.Format("Brak obsługi eksportu dla {0}", exportParams.Type));
            }
            try
            {
                using (var outStream = File.CreateText(filePath))
                {
                    var streamWriter = new JpkToXmlStreamWriter(outStream);
                    container.CollectBegin(streamWriter);
                    container.Use(exportParams);
                    LoadJpkDataToModel(exportParams, container);
                    container.CollectEnd();
                }
            }
            catch
            {
                // If the process failed, delete empty or incomplete file.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                throw;
            }
        }

        private JpkReportRecord SaveJpkReportRecordToRepository(JpkExportParams exportParams,
            ExportDataContainer container, string filePath)
        {
            this.Progress(exportParams.ShowGUI, "Zapis informacji...");
            var jpkXmlBaseData = container.JpkData;
            var submittingPurpose = JpkSubmittingPurpose.Submit;
            short? sequence = null;
            // For JPK_VAT version 3 the purpose comes from the Korekta flag, and a sequence number
            // is kept only for corrections. Every other report takes the purpose from the header's
            // CelZlozenia, parsed as an integer and cast to the enum.
            if (exportParams.Type == ReportType.JPK_VAT && exportParams.Wersja == 3)
            {
                submittingPurpose = exportParams.Korekta
                    ? JpkSubmittingPurpose.Correction
                    : JpkSubmittingPurpose.Submit;
                if (exportParams.Korekta)
                {
                    sequence = exportParams.NumerKolejny;
                }
            }
            else
            {
                submittingPurpose = (JpkSubmittingPurpose) int.Parse(jpkXmlBaseData.Naglowek.CelZlozenia);
            }
            // Keeps the first space-separated token of kodSystemowy, or null when kodSystemowy is
            // null.
            var systemCode = jpkXmlBaseData.Naglowek.KodFormularza.kodSystemowy?.Split(new[] {' '},
                StringSplitOptions.RemoveEmptyEntries)[0];
            short formVariant;
            // A header variant that is not a number leaves formVariant at 0.
            short.TryParse(jpkXmlBaseData.Naglowek.WariantFormularza, out formVariant);
            var record = new JpkReportRecord
            {
                Control = exportParams.ControlType,
                CreatedDate = DateTime.Parse(jpkXmlBaseData.Naglowek.DataWytworzeniaJPK),
                FileName = Path.GetFileNameWithoutExtension(filePath),
                FilePath = Path.GetDirectoryName(filePath),
                FullFilePath = filePath,
                FormCode = jpkXmlBaseData.Naglowek.KodFormularza.Value,
                FormVariant = formVariant,
                FromDate = exportParams.DataOd,
                ToDate = exportParams.DataDo,
                InternalState = JpkStatus.Created,
                SubmittingPurpose = submittingPurpose,
                Sequence = sequence,
                TaxPayerName = (jpkXmlBaseData.Podmiot != null)
                    ? jpkXmlBaseData.Podmiot.IdentyfikatorPodmiotu.PelnaNazwa
                    : string.Empty,
                TaxPayerNip = (jpkXmlBaseData.Podmiot != null) ? jpkXmlBaseData.Podmiot.IdentyfikatorPodmiotu.NIP : string.Empty,
                Email = (jpkXmlBaseData.Podmiot != null) ? jpkXmlBaseData.Podmiot.Email : string.Empty,
                SystemCode = systemCode,
                ContainsDeclaration = exportParams.IncludeDeclarationData,
                ContainsEvidence = exportParams.IncludeEvidenceData
            };
            // Only V7 parameter sets carry the natural-person flag; other records keep the
            // default.
            if (exportParams is JpkV7ExportParams v7ExportParams)
            {
                record.OsobaFizyczna = v7ExportParams.IsNaturalPerson;
            }
            // Subscribers persist the record; the declaration id is passed along with it.
            this.SaveExported?.Invoke(this, new SaveExportedEventArgs(record, exportParams.DeclarationId));
            return record;
        }

        private ExportDataContainer CreateDataContainer(ReportType type, DateTime period)
        {
            // These schema parameters are used only for JPK_VAT. EWP gets its own with Recent
            // false, so its schema version is always chosen by the period.
            var jpkSchemaParams = new JpkSchemaParams(period, this.jpkParamsAttendant.UseRecentSchema(), type);
            switch (type)
            {
                case ReportType.JPK_FAS:
                    return new ExportFaDataContainer();
                case ReportType.JPK_FAZ:
                    return new ExportFaDataContainer();
                case ReportType.JPK_KR:
                    return new ExportKrDataContainer();
                case ReportType.JPK_MAG:
                    return new ExportMagDataContainer();
                case ReportType.JPK_VAT:
                    return new ExportVatDataContainer(jpkSchemaParams);
                case ReportType.JPK_V7M:
                case ReportType.JPK_V7K:
                    return new ExportV7DataContainer(type, period);
                case ReportType.JPK_WB:
                    return new ExportWbDataContainer();
                case ReportType.JPK_PKPIR:
                    return new ExportPkpirDataContainer();
                case ReportType.JPK_EWP:
                    return new ExportEwpDataContainer(new JpkSchemaParams(period, false, type));
            }
            // Unsupported report types give null, which ExportJpkToXmlFileInt turns into an
            // ArgumentNullException.
            return null;
        }

        private IEnumerable<JpkExportParams> GetMatchingParamsForExport(IEnumerable<JpkExportParams> list)
        {
            var result = new List<JpkExportParams>();
            foreach (var parameters in list)
            {
                if (this.DetectMatchingJpkExportParameters(parameters))
                {
                    result.Add(parameters);
                }
            }
            return result;
        }

        private void LoadJpkDataToModel(JpkExportParams parameters, ExportDataContainer container)
        {
            this.LoadData?.Invoke(this, new LoadDataEventArgs(parameters, container));
        }

        private bool DetectMatchingJpkExportParameters(JpkExportParams parameters)
        {
            if (this.DetectData != null)
            {
                var detectDataEventArgs = new DetectDataEventArgs(parameters);
                this.DetectData(this, detectDataEventArgs);
                return detectDataEventArgs.Detected;
            }
            // With no DetectData handler, no set is ever exported.
            return false;
        }

        private void Progress(bool show, string text)
        {
            if (this.WaitInfo != null)
            {
                this.WaitInfo(this, new WaitInfoEventArgs
                {
                    Show = show,
                    Text = text
                });
            }
        }

        /// <summary>
        /// Builds a name from the report prefix, dates and a hexadecimal counter that starts at
        /// Environment.TickCount. The counter is incremented until no file with that name exists in
        /// the folder. Example: a start of 255 gives the suffix "ff"; if that file exists, the next
        /// attempt uses "100".
        /// </summary>
        private string OutputFileName(JpkExportParams parameters)
        {
            var filePath = string.Empty;
            var counter = Environment.TickCount;
            while (filePath == string.Empty)
            {
                var format = "";
                // V7 names carry the period month, "Kor" or "Zl", and the declaration and evidence
                // markers. All other reports carry the from and to dates.
                if (parameters.Type.Equals(ReportType.JPK_V7K) || parameters.Type.Equals(ReportType.JPK_V7M))
                {
                    format = string.Format("{0}_{1}_{2}_{3}_{4}_{5}.xml",
                        EnumHelper.GetFilePrefix(parameters.Type),
                        parameters.DataOd.ToString("yyyyMM"),
                        parameters.Korekta ? "Kor" : "Zl",
                        (parameters.IncludeDeclarationData ? "Dekl" : "") +
                        (parameters.IncludeEvidenceData ? "Ew" : ""),
                        DateTime.Now.ToString("yyyyMMdd"),
                        Convert.ToString(counter, 16)
                    );
                }
                else
                {
                    format = string.Format("{0}_{1}_{2}_{3}.xml",
                        EnumHelper.GetFilePrefix(parameters.Type),
                        parameters.DataOd.ToString("yyyyMMdd"),
                        parameters.DataDo.ToString("yyyyMMdd"),
                        Convert.ToString(counter, 16)
                    );
                }
                filePath = Path.Combine(parameters.Folder, format);
                if (File.Exists(filePath))
                {
                    filePath = string.Empty;
                }
                counter++;
            }
            return filePath;
        }

        /// <summary>
        /// MAG gets one fresh copy. WB, FAS and FAZ get one copy per currency returned by the
        /// attendant, so an empty currency list gives an empty list and therefore NoData. Every
        /// other type passes the original object through. In the copies, any property not listed,
        /// such as ShowGUI or Korekta, keeps the default of a new JpkExportParams.
        /// </summary>
        private List<JpkExportParams> MultiplyJpkExportParamsByCurrencies(JpkExportParams parameters)
        {
            var list = new List<JpkExportParams>();
            if (parameters.Type == ReportType.JPK_MAG)
            {
                list.Add(new JpkExportParams
                {
                    Type = parameters.Type,
                    DataOd = parameters.DataOd,
                    DataDo = parameters.DataDo,
                    KodUrzedu = parameters.KodUrzedu,
                    Folder = parameters.Folder,
                    ControlType = parameters.ControlType,
                    MagazynId = parameters.MagazynId,
                    Magazyn = parameters.Magazyn
                });
            }
            else if (parameters.Type == ReportType.JPK_WB)
            {
                var currencies = jpkParamsAttendant.GetCurrencies(parameters);
                foreach (var currency in currencies)
                {
                    list.Add(new JpkExportParams
                    {
                        Type = parameters.Type,
                        DataOd = parameters.DataOd,
                        DataDo = parameters.DataDo,
                        KodUrzedu = parameters.KodUrzedu,
                        Folder = parameters.Folder,
                        Bufor = parameters.Bufor,
                        KontoRachunku = parameters.KontoRachunku,
                        NumerRachunku = parameters.NumerRachunku,
                        ControlType = parameters.ControlType,
                        Waluta = currency
                    });
                }
            }
            else if (parameters.Type == ReportType.JPK_FAS || parameters.Type == ReportType.JPK_FAZ)
            {
                var currencies = jpkParamsAttendant.GetCurrencies(parameters);
                foreach (var currency in currencies)
                {
                    list.Add(new JpkExportParams
                    {
                        Type = parameters.Type,
                        DataOd = parameters.DataOd,
                        DataDo = parameters.DataDo,
                        KodUrzedu = parameters.KodUrzedu,
                        Folder = parameters.Folder,
                        Bufor = parameters.Bufor,
                        ControlType = parameters.ControlType,
                        Waluta = currency,
                        DateType = parameters.DateType,
                        Magazyn = parameters.Magazyn
                    });
                }
            }
            else
            {
                list.Add(parameters);
            }
            return list;
        }
    }
}
