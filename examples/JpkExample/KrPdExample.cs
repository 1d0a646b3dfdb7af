/*
 * Runs a JPK_KR_PD report from fixed sample data through plugins registered in a ServiceFactory.
 * The XML export plugin and the Excel export plugin are both registered under the report type's
 * name. Those plugins are then used by JpkToXmlExportService and JpkReportToExcelExportService.
 * Run checks the settings and that the period has documents, writes the XML file and saves the
 * record in RDF. It then validates that file against the XSD and converts the same file to xlsx.
 * Each step after the export reads the file written to disk, so the write must finish first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PrilaDex.Common.Application;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Interface;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD;
using PrilaDex.JPK.ApplicationLayer.Services;

namespace JpkExample
{
    /// <summary>
    /// JPK_KR_PD: export to XML (JpkToXmlExportService with the plugin registered in the service factory),
    /// validation against the shipped XSD and export of the XML to Excel. The ERP side supplies the data service.
    /// </summary>
    internal static class KrPdExample
    {
        /// <summary>
        /// Returns the same hard-coded rows on every call and never queries anything, so the output
        /// always holds one counterparty, two accounts and one balanced journal entry.
        /// </summary>
        private class DataService : IJpkKrPdReportDataService
        {
            /// <summary>
            /// An empty list means the loop at the start of the export prints nothing.
            /// </summary>
            public IList<(MessageType messageType, string messageText)> ValidateSettingsForJpkExport(JpkKrPdExportParams exportParams) => new List<(MessageType, string)>();
            /// <summary>
            /// Always true, so Run never takes its early return.
            /// </summary>
            public bool HasDocumentsInPeriod(JpkKrPdExportParams exportParams) => true;
            public ZOiSType GetZOiSType() => ZOiSType.ZOiS1;

            public TPodmiot1 GetPodmiot(JpkKrPdExportParams exportParams) => new TPodmiot1
            {
                IdentyfikatorPodmiotu = new TIdentyfikatorOsobyNiefizycznej { NIP = "5260250274", PelnaNazwa = "Firma Przykladowa Sp. z o.o." },
                Adres = new TAdres { AdresPol = new TAdresPolski1 { KodKraju = "PL", Wojewodztwo = "mazowieckie", Powiat = "Warszawa", Gmina = "Warszawa", NrDomu = "1", Miejscowosc = "Warszawa", KodPocztowy = "00-001" } }
            };

            /// <summary>
            /// One counterparty, K1; the journal entry refers to it through KodKontrahenta.
            /// </summary>
            public IEnumerable<TKontrahent> GetKontrahent(JpkKrPdExportParams exportParams)
            {
                yield return new TKontrahent { KodKontrahenta = "K1", KodKraju = "PL", NrId = "1130001111" };
            }

            /// <summary>
            /// The new() constraint lets the same two rows be built as whichever TZOiSBase subtype
            /// the caller asks for; zOiSType and workingContext are ignored. Account 130 has debits
            /// of 1230 and account 700 has credits of 1230, so the total debits equal the total
            /// credits.
            /// </summary>
            public IEnumerable<T> GetZOiS<T>(JpkKrPdExportParams exportParams, ZOiSType zOiSType, WorkingContext workingContext) where T : TZOiSBase, new()
            {
                yield return new T { KodKonta = "130", OpisKonta = "Rachunek bankowy", TypKonta = "Aktywne", ObrotyWinien = 1230m, ObrotyWinienNarast = 1230m, SaldoWinien = 1230m };
                yield return new T { KodKonta = "700", OpisKonta = "Przychody", TypKonta = "Wynikowe", ObrotyMa = 1230m, ObrotyMaNarast = 1230m, SaldoMa = 1230m };
            }

            /// <summary>
            /// The two account lines (1230 Wn on 130, 1230 Ma on 700) match KwotaOperacji and the
            /// turnovers returned by GetZOiS.
            /// </summary>
            public IEnumerable<TDziennik> GetDziennik(JpkKrPdExportParams exportParams, WorkingContext workingContext)
            {
                yield return new TDziennik
                {
                    NrZapisuDziennika = "1", NrDowoduKsiegowego = "FV 1/2024", RodzajDowodu = "FV", KodKontrahenta = "K1", OpisOperacji = "Sprzedaz",
                    DataOperacji = new DateTime(2024, 3, 5), DataDowodu = new DateTime(2024, 3, 5), DataKsiegowania = new DateTime(2024, 3, 6), KwotaOperacji = 1230m,
                    KontoZapis = new List<TKontoZapis>
                    {
                        new TKontoZapis { OpisZapisu = "Sprzedaz", KodKonta = "130", Kwota_Wn = 1230m },
                        new TKontoZapis { OpisZapisu = "Sprzedaz", KodKonta = "700", Kwota_Ma = 1230m }
                    }
                };
            }

            /// <summary>
            /// Only the income figure is set, and it equals the 1230 booked on account 700.
            /// </summary>
            public IncomeCostRecord GetRPD(JpkKrPdExportParams exportParams) => new IncomeCostRecord { PrzychodyPodlOpodatUjeteWKsiegach = 1230m };
        }

        public static void Run(string folder)
        {
            // Both plugins use the same key, the name of ReportType.JPK_KR_PD, which is also the
            // Type that exportParams carries.
            var factory = new ServiceFactory();
            factory.Register<IJpkToXmlExportServicePlugin>(ReportType.JPK_KR_PD.ToString(), new JpkKrPdToXmlExportServicePlugin(new DataService(), new ApplicationFolders()));
            factory.Register<IJpkReportToExcelExportServicePlugin>(ReportType.JPK_KR_PD.ToString(), new JpkKrPdReportToExcelExportServicePlugin());
            var xmlService = new JpkToXmlExportService(factory);
            // The period, the fiscal year and the tax year all span calendar 2024, so the March
            // journal dates fall inside all three.
            var exportParams = new JpkKrPdExportParams
            {
                Type = ReportType.JPK_KR_PD, DataOd = new DateTime(2024, 1, 1), DataDo = new DateTime(2024, 12, 31), KodUrzedu = "1471",
                FiscalYearStartDate = new DateTime(2024, 1, 1), FiscalYearEndDate = new DateTime(2024, 12, 31),
                TaxYearStartDate = new DateTime(2024, 1, 1), TaxYearEndDate = new DateTime(2024, 12, 31)
            };
            // The message type is ignored and only the percentage and text are printed.
            Action<int, string, MessageType> progress = (value, text, type) => Console.WriteLine("JPK_KR_PD {0}% {1}", value, text);

            // Messages are only printed; even error messages do not stop the export.
            foreach (var (type, text) in xmlService.ValidateSettingsForJpkExport(exportParams))
                Console.WriteLine("{0}: {1}", type, text);
            if (!xmlService.HasDocumentsInPeriod(exportParams))
                return;

            var xmlPath = Path.Combine(folder, "JPK_KR_PD.xml");
            JpkReportRecord record;
            // File.Create overwrites any earlier file and opens it without sharing. The using
            // block closes it before the file is read again, because opening it while still held
            // would fail.
            using (var stream = File.Create(xmlPath))
                record = xmlService.ExportJpkReportToXml(exportParams, stream, progress);
            // The handler is attached only after ExportJpkReportToXml has returned. It therefore
            // sees only events raised from SaveReportInRDF onward.
            xmlService.ReportExported += (s, e) => Console.WriteLine("{0}: {1} ({2})", e.Record.FormCode, xmlPath, e.Record.TaxPayerNip);
            xmlService.SaveReportInRDF(record, progress);

            using (var reader = new StreamReader(xmlPath))
            {
                var validation = xmlService.ValidateXml(exportParams, reader, progress);
                Console.WriteLine("JPK_KR_PD XSD: {0} {1}", validation.ValidationStatus, validation.ValidationMessage);
            }

            var xlsxPath = Path.Combine(folder, "JPK_KR_PD.xlsx");
            // A new Excel service is built on the same factory, which holds the Excel plugin
            // registered above. The XML reader and the xlsx stream are both closed once the export
            // returns.
            using (var reader = XmlReader.Create(xmlPath))
            using (var xlsx = File.Create(xlsxPath))
            {
                var result = new JpkReportToExcelExportService(factory).ExportJpkReportToExcel(exportParams, reader, xlsx, progress);
                Console.WriteLine("JPK_KR_PD Excel: {0} {1} {2}", result.ExportStatus, xlsxPath, result.ExportMessage);
            }
        }
    }
}
