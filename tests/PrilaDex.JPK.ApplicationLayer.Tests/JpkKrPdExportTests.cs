/*
 * Tests JPK_KR_PD export through plugins that a ServiceFactory holds under the report type's name.
 * KrPdData stands in for the accounting data source. JpkToXmlExportService writes the XML into a
 * stream, and the test validates those bytes against the XSD and parses them.
 * JpkReportToExcelExportService then reads the same XML bytes to build a workbook, so an XML
 * export always runs first. Report types with no registered plugin (JPK_KR here) are used to check
 * the service's fallback answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using PrilaDex.Common.Application;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using PrilaDex.JPK.ApplicationLayer.Interface;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD;
using PrilaDex.JPK.ApplicationLayer.Services;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    public class JpkKrPdExportTests
    {
        /// <summary>
        /// Target namespace of the report. Subject identity fields such as NIP are written in the
        /// Etd namespace below.
        /// </summary>
        private static readonly XNamespace Tns = "http://jpk.mf.gov.pl/wzor/2024/09/04/09041/";
        private static readonly XNamespace Etd = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/09/13/eD/DefinicjeTypy/";

        // JPK_KR_PD data as the accounting system hands it in.
        private class KrPdData : IJpkKrPdReportDataService
        {
            /// <summary>
            /// Chooses which account-list variant GetZOiSType reports; a test switches it to ZOiS8
            /// to get that sheet.
            /// </summary>
            public ZOiSType ZOiS = ZOiSType.ZOiS2;
            /// <summary>
            /// Lets a test simulate a period with no documents.
            /// </summary>
            public bool HasDocuments = true;

            /// <summary>
            /// Returns exactly one error when KodUrzedu is null, and an empty list otherwise.
            /// </summary>
            public IList<(MessageType messageType, string messageText)> ValidateSettingsForJpkExport(JpkKrPdExportParams exportParams)
                => exportParams.KodUrzedu == null ? new List<(MessageType, string)> { (MessageType.Error, "Brak kodu urzędu") } : new List<(MessageType, string)>();

            public bool HasDocumentsInPeriod(JpkKrPdExportParams exportParams) => HasDocuments;

            public TPodmiot1 GetPodmiot(JpkKrPdExportParams exportParams) => new TPodmiot1
            {
                IdentyfikatorPodmiotu = new TIdentyfikatorOsobyNiefizycznej { NIP = "5250001009", PelnaNazwa = "Firma Sp. z o.o." },
                Adres = new TAdres { AdresPol = new TAdresPolski1 { KodKraju = "PL", Wojewodztwo = "mazowieckie", Powiat = "Warszawa", Gmina = "Warszawa", NrDomu = "1", Miejscowosc = "Warszawa", KodPocztowy = "00-001" } },
                Znacznik_MSSF = 1
            };

            public IEnumerable<TKontrahent> GetKontrahent(JpkKrPdExportParams exportParams)
            {
                yield return new TKontrahent { KodKontrahenta = "K1", KodKraju = "PL", NrId = "1130001111" };
            }

            public ZOiSType GetZOiSType() => ZOiS;

            /// <summary>
            /// Two accounts. Account 130 opens at 1000 with debits of 250.50 and credits of 100,
            /// closing at 1000 + 250.50 - 100 = 1150.50 debit. Account 201 has credits of 250.50
            /// and carries the PD marker.
            /// </summary>
            public IEnumerable<T> GetZOiS<T>(JpkKrPdExportParams exportParams, ZOiSType zOiSType, WorkingContext workingContext) where T : TZOiSBase, new()
            {
                yield return new T { KodKonta = "130", OpisKonta = "Rachunek bankowy", TypKonta = "Aktywne", BilansOtwarciaWinien = 1000m, ObrotyWinien = 250.50m, ObrotyMa = 100m, ObrotyWinienNarast = 250.50m, ObrotyMaNarast = 100m, SaldoWinien = 1150.50m };
                yield return new T { KodKonta = "201", OpisKonta = "Rozrachunki", TypKonta = "Pasywne", ObrotyMa = 250.50m, ObrotyMaNarast = 250.50m, SaldoMa = 250.50m, ZnacznikPD = "PD.1" };
            }

            /// <summary>
            /// Two entries, each balanced with one debit and one credit posting of equal amount:
            /// 250.50 and 100. That makes 2 entries, 4 postings and 350.50 on each side.
            /// </summary>
            public IEnumerable<TDziennik> GetDziennik(JpkKrPdExportParams exportParams, WorkingContext workingContext)
            {
                yield return Entry("1", "FV 1/2024", 250.50m, new TKontoZapis { OpisZapisu = "Wpłata", KodKonta = "130", Kwota_Wn = 250.50m }, new TKontoZapis { OpisZapisu = "Wpłata", KodKonta = "201", Kwota_Ma = 250.50m });
                yield return Entry("2", "WB 1/2024", 100m, new TKontoZapis { OpisZapisu = "Opłata", KodKonta = "402", Kwota_Wn = 100m }, new TKontoZapis { OpisZapisu = "Opłata", KodKonta = "130", Kwota_Ma = 100m });
            }

            private static TDziennik Entry(string nr, string dowod, decimal kwota, params TKontoZapis[] zapisy) => new TDziennik
            {
                NrZapisuDziennika = nr, NrDowoduKsiegowego = dowod, RodzajDowodu = "FV", KodKontrahenta = "K1", OpisOperacji = "Operacja " + nr, KwotaOperacji = kwota,
                DataOperacji = new DateTime(2024, 1, 10), DataDowodu = new DateTime(2024, 1, 10), DataKsiegowania = new DateTime(2024, 1, 11), KontoZapis = zapisy.ToList()
            };

            /// <summary>
            /// Book income 250.50 and costs 100 for the RPD section.
            /// </summary>
            public IncomeCostRecord GetRPD(JpkKrPdExportParams exportParams) => new IncomeCostRecord { PrzychodyPodlOpodatUjeteWKsiegach = 250.50m, KosztyUzyskaniaPrzychodowUjeteWKsiegach = 100m };
        }

        /// <summary>
        /// Covers a whole calendar year, with fiscal and tax years matching the period, a set
        /// office code and ControlType JPK.
        /// </summary>
        private static JpkKrPdExportParams Params() => new JpkKrPdExportParams
        {
            Type = ReportType.JPK_KR_PD, DataOd = new DateTime(2024, 1, 1), DataDo = new DateTime(2024, 12, 31), KodUrzedu = "1471", ControlType = ControlType.JPK,
            FiscalYearStartDate = new DateTime(2024, 1, 1), FiscalYearEndDate = new DateTime(2024, 12, 31), TaxYearStartDate = new DateTime(2024, 1, 1), TaxYearEndDate = new DateTime(2024, 12, 31)
        };

        /// <summary>
        /// Both services find a plugin by the report type's name, so only JPK_KR_PD is registered.
        /// Other types fall back to the services' default behaviour.
        /// </summary>
        private static ServiceFactory Factory(KrPdData data)
        {
            var factory = new ServiceFactory();
            factory.Register<IJpkToXmlExportServicePlugin>(ReportType.JPK_KR_PD.ToString(), new JpkKrPdToXmlExportServicePlugin(data, new ApplicationFolders()));
            factory.Register<IJpkReportToExcelExportServicePlugin>(ReportType.JPK_KR_PD.ToString(), new JpkKrPdReportToExcelExportServicePlugin());
            return factory;
        }

        /// <summary>
        /// The bytes are copied out with ToArray before the using block disposes the stream.
        /// </summary>
        private static (JpkReportRecord, byte[]) Export(JpkToXmlExportService service, JpkExportParams exportParams)
        {
            using (var stream = new MemoryStream())
            {
                var record = service.ExportJpkReportToXml(exportParams, stream);
                return (record, stream.ToArray());
            }
        }

        /// <summary>
        /// Validates with a fresh Params rather than the export's own parameters.
        /// </summary>
        private static XmlValidationResult Validate(JpkToXmlExportService service, byte[] xml)
        {
            using (var reader = new StreamReader(new MemoryStream(xml)))
            {
                return service.ValidateXml(Params(), reader);
            }
        }

        [Fact]
        public void ExportJpkReportToXml_WritesKrPdReportThatValidatesAgainstShippedXsd()
        {
            var service = new JpkToXmlExportService(Factory(new KrPdData()));
            var exportParams = Params();
            // Correction filing with a tax year starting before the report period; the header's
            // RokPdDataOd takes that earlier start.
            exportParams.Korekta = true;
            exportParams.TaxYearStartDate = new DateTime(2023, 10, 1);

            var (record, xml) = Export(service, exportParams);

            Assert.Equal("JPK_KR_PD", record.FormCode);
            Assert.Equal("JPK_KR_PD", record.SystemCode);
            Assert.Equal("5250001009", record.TaxPayerNip);
            Assert.Equal(JpkSubmittingPurpose.Correction, record.SubmittingPurpose);
            var validation = Validate(service, xml);
            Assert.True(validation.ValidationStatus == XmlValidationResult.Status.Success, validation.ValidationMessage);

            var root = XDocument.Load(new MemoryStream(xml)).Root;
            Assert.Equal(Tns + "JPK", root.Name);
            // A correction is written with CelZlozenia 2.
            Assert.Equal("2", (string)root.Element(Tns + "Naglowek").Element(Tns + "CelZlozenia"));
            Assert.Equal("2023-10-01", (string)root.Element(Tns + "Naglowek").Element(Tns + "RokPdDataOd"));
            Assert.Equal("5250001009", (string)root.Descendants(Etd + "NIP").Single());
            // One ZOiS2 element per account, in the order the data source yields them, with the
            // account code in S_1.
            Assert.Equal(new[] { "130", "201" }, root.Element(Tns + "ZOiS").Elements(Tns + "ZOiS2").Select(z => (string)z.Element(Tns + "S_1")));
            Assert.Null(root.Descendants(Tns + "Z_7").First().Parent.Element(Tns + "Z_4"));
            var ctrl = root.Element(Tns + "Ctrl");
            // The control values match the data: 2 entries, 250.50 + 100 = 350.50 in operation
            // amounts, 4 postings, and debit and credit posting totals of 350.50 each.
            Assert.Equal(new[] { "2", "350.50", "4", "350.50", "350.50" }, ctrl.Elements().Select(e => (string)e));
        }

        [Fact]
        public void ValidateXml_BrokenKrPdFile_GivesValidationError()
        {
            var service = new JpkToXmlExportService(Factory(new KrPdData()));
            var document = XDocument.Load(new MemoryStream(Export(service, Params()).Item2));
            // Three decimal places in C_2 and the removal of RPD both break the schema, and the
            // message must name both elements.
            document.Root.Element(Tns + "Ctrl").Element(Tns + "C_2").Value = "350.505";
            document.Root.Element(Tns + "RPD").Remove();

            var result = Validate(service, Encoding.UTF8.GetBytes(document.ToString()));

            Assert.Equal(XmlValidationResult.Status.ValidationError, result.ValidationStatus);
            Assert.Contains("C_2", result.ValidationMessage);
            Assert.Contains("RPD", result.ValidationMessage);
        }

        [Fact]
        public void PreExportChecksAndRecording_GoThroughThePluginOfTheReportType()
        {
            // No documents and no office code for JPK_KR_PD. The other type, JPK_KR, has no
            // plugin, and for it the service reports no errors and documents present.
            var data = new KrPdData { HasDocuments = false };
            var service = new JpkToXmlExportService(Factory(data));
            var exportParams = Params();
            exportParams.KodUrzedu = null;
            var other = new JpkExportParams { Type = ReportType.JPK_KR };
            JpkReportRecord recorded = null;
            service.ReportExported += (s, e) => recorded = e.Record;

            Assert.Equal((MessageType.Error, "Brak kodu urzędu"), service.ValidateSettingsForJpkExport(exportParams).Single());
            Assert.Empty(service.ValidateSettingsForJpkExport(other));
            Assert.False(service.HasDocumentsInPeriod(exportParams));
            Assert.True(service.HasDocumentsInPeriod(other));
            // With CancelExportProces set, the export returns null instead of a record.
            exportParams.CancelExportProces = true;
            Assert.Null(service.ExportJpkReportToXml(exportParams, new MemoryStream()));

            var record = new JpkReportRecord { FormCode = "JPK_KR_PD" };
            // Saving raises ReportExported with the same record instance.
            service.SaveReportInRDF(record);
            Assert.Same(record, recorded);
        }

        [Fact]
        public void ExportJpkReportToExcel_WritesSheetsWithValuesOfTheKrPdXml()
        {
            // With ZOiS8 data the account-list sheet is named after that variant.
            var factory = Factory(new KrPdData { ZOiS = ZOiSType.ZOiS8 });
            var xml = Export(new JpkToXmlExportService(factory), Params()).Item2;
            var service = new JpkReportToExcelExportService(factory);
            var xlsx = new MemoryStream();

            var result = service.ExportJpkReportToExcel(Params(), XmlReader.Create(new MemoryStream(xml)), xlsx);

            Assert.Equal(ExcelExportResult.Status.Success, result.ExportStatus);
            using (var document = SpreadsheetDocument.Open(new MemoryStream(xlsx.ToArray()), false))
            {
                var workbook = document.WorkbookPart;
                // One sheet per top-level XML element, in document order.
                Assert.Equal(new[] { "Naglowek", "Podmiot1", "Kontrahent", "ZOiS8", "Dziennik", "Ctrl", "RPD" },
                    workbook.Workbook.Sheets.Elements<Sheet>().Select(s => s.Name.Value));
                // Finds the sheet's part by name and returns the text of the cell at the
                // reference, or null if the cell or its value is missing.
                string Cell(string sheet, string reference)
                {
                    var id = workbook.Workbook.Sheets.Elements<Sheet>().Single(s => s.Name == sheet).Id;
                    var part = (WorksheetPart)workbook.GetPartById(id);
                    return part.Worksheet.Descendants<Cell>().SingleOrDefault(c => c.CellReference == reference)?.CellValue?.Text;
                }
                // Row 1 holds headers, so the subject's values are in row 2; the NIP is in A and
                // the postal code in L.
                Assert.Equal("5250001009", Cell("Podmiot1", "A2"));
                Assert.Equal("00-001", Cell("Podmiot1", "L2"));
                Assert.Equal("1", Cell("Podmiot1", "N2"));
                Assert.Equal("201", Cell("ZOiS8", "A3"));
                // Each journal entry's row is followed by one row per posting: the first entry is
                // in row 2, its postings in rows 3 and 4, and the second entry in row 5.
                Assert.Equal("FV 1/2024", Cell("Dziennik", "C2"));
                Assert.Equal("250.50", Cell("Dziennik", "P3"));
                Assert.Equal("201", Cell("Dziennik", "O4"));
                Assert.Equal("250.50", Cell("Dziennik", "S4"));
                Assert.Equal("WB 1/2024", Cell("Dziennik", "C5"));
                Assert.Equal("4", Cell("Ctrl", "C2"));
                Assert.Equal("250.50", Cell("RPD", "C2"));
            }

            // JPK_KR has no Excel plugin registered, so the export reports Error.
            var unsupported = service.ExportJpkReportToExcel(new JpkExportParams { Type = ReportType.JPK_KR }, XmlReader.Create(new MemoryStream(xml)), new MemoryStream());
            Assert.Equal(ExcelExportResult.Status.Error, unsupported.ExportStatus);

            // a yes/no value in a row with the alternate background gets that row's background
            var flag = OpenXmlSaxHelper.CreateCell(2, 3, true);
            Assert.Equal(CellValues.Boolean, flag.DataType.Value);
            Assert.Equal(9U, flag.StyleIndex.Value);
        }
    }
}
