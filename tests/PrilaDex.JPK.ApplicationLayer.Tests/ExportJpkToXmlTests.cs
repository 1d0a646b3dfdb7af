/*
 * Runs ExportJpkToXmlService end to end through its events. DetectData says whether there is data,
 * and LoadData fills an ExportDataContainer with a subject (Podmiot) and report rows. SaveExported
 * and Finalize are caught in fields, then each test reads the XML written to disk and checks the
 * root namespace, header values, control sums and file names for one report type. Other tests
 * cover the paths with no data, a cancelled export and a failing load. xUnit makes a new instance
 * for each test, so each test gets its own temporary folder, which Dispose deletes together with
 * everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Interface;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Services;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    /// <summary>
    /// Dispose removes the folder recursively, so the files left by one test never reach the next;
    /// several tests assert that the folder is empty.
    /// </summary>
    public class ExportJpkToXmlTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form makes the folder name unique to this instance.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jpk_e1_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every record the service reports through SaveExported, in the order they arrive.
        /// </summary>
        private readonly List<JpkReportRecord> saved = new List<JpkReportRecord>();
        /// <summary>
        /// The arguments of the latest Finalize. Each call overwrites it, so after a second service
        /// is built in the same test this holds that service's outcome.
        /// </summary>
        private FinalizeEventArgs finalized;

        public ExportJpkToXmlTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Test double for IJpkParametersAttendant. Currencies is what GetCurrencies answers, and
        /// the JPK_FA test expects one output file per listed currency. Recent is false unless a
        /// test sets it.
        /// </summary>
        internal class Attendant : IJpkParametersAttendant
        {
            public string[] Currencies = { "PLN" };
            public bool Recent;
            public bool UseRecentSchema() => Recent;
            public IEnumerable<string> GetCurrencies(JpkExportParams parameters) => Currencies;
        }

        /// <summary>
        /// A subject with the same NIP at top level and in IdentyfikatorPodmiotu; the JPK_FA test
        /// expects that NIP both on the record and under Podmiot1.
        /// </summary>
        internal static JPKPodmiot Podmiot() => new JPKPodmiot
        {
            NIP = "5260250274",
            PelnaNazwa = "Firma Testowa Sp. z o.o.",
            Email = "biuro@firma.pl",
            IdentyfikatorPodmiotu = new TIdentyfikatorOsobyNiefizycznej { NIP = "5260250274", PelnaNazwa = "Firma Testowa Sp. z o.o." },
            AdresPodmiotu = new TAdresPolski
            {
                KodKraju = "PL", Wojewodztwo = "mazowieckie", Powiat = "Warszawa", Gmina = "Warszawa", Ulica = "Prosta",
                NrDomu = "1", Miejscowosc = "Warszawa", KodPocztowy = "00-001", Poczta = "Warszawa"
            }
        };

        /// <summary>
        /// Wires all four handlers. With detected false, DetectData reports no data. LoadData
        /// forwards the container and parameters the service passes, so a loader can read per-run
        /// values such as the currency in p.Waluta.
        /// </summary>
        private ExportJpkToXmlService Service(Action<ExportDataContainer, JpkExportParams> load, Attendant attendant = null, bool detected = true)
        {
            var service = new ExportJpkToXmlService(attendant ?? new Attendant());
            service.DetectData += (s, e) => e.Detected = detected;
            service.LoadData += (s, e) => load(e.Container, e.Parameters);
            service.SaveExported += (s, e) => saved.Add(e.Record);
            service.Finalize += (s, e) => finalized = e;
            return service;
        }

        /// <summary>
        /// DataDo is the last day of the start month: 2024-03-01 gives 2024-03-31, which is where
        /// the "20240301_20240331" in the JPK_FA file name comes from. Magazyn is empty unless a
        /// test sets it.
        /// </summary>
        private JpkExportParams Params(ReportType type, DateTime from) => new JpkExportParams
        {
            Type = type, DataOd = from, DataDo = from.AddMonths(1).AddDays(-1), KodUrzedu = "1471",
            NazwaSystemu = "Test", Folder = folder, ControlType = ControlType.JPK, Magazyn = ""
        };

        /// <summary>
        /// Parses the written file and fails unless the root is JPK in the given namespace, which
        /// is how each test pins the form version used.
        /// </summary>
        private static XElement Load(JpkReportRecord record, string ns)
        {
            var root = XDocument.Load(record.FullFilePath).Root;
            Assert.Equal(XName.Get("JPK", ns), root.Name);
            return root;
        }

        /// <summary>
        /// Walks down by local name only, taking the first match at each step, so one path works
        /// whatever namespace each element is in. A missing element makes First throw, which fails
        /// the test.
        /// </summary>
        private static string Value(XElement root, params string[] path)
        {
            var e = root;
            foreach (var name in path)
                e = e.Elements().First(x => x.Name.LocalName == name);
            return e.Value;
        }

        [Fact]
        public void ExportsJpkFaWithInvoiceAndRowControlSums()
        {
            // One invoice with gross 123 and one row with net 100 and quantity 1.5. The expected
            // control values are "123", "100" and "1.5", so amounts are written without trailing
            // zeros here.
            var service = Service((c, p) =>
            {
                c.Add(Podmiot());
                // The currency is taken from the parameters of the run rather than fixed, so the
                // same loader serves every currency pass.
                c.Add(new JPKFaktura { Waluta = p.Waluta, DataWystawienia = new DateTime(2024, 3, 5), NrDokumentu = "FV/1", SprzedawcaNazwa = "S", NettoPodstawowa = 100m, VatPodstawowa = 23m, Brutto = 123m, RodzajFaktury = "VAT" });
                c.Add(new JPKFakturaWiersz { NrDokumentu = "FV/1", NazwaTowaru = "Usługa", Ilosc = 1.5m, NettoWartosc = 100m, Stawka = "23", StawkaPodatku = 0.23m });
            });

            var records = service.ExportJpkReportToXml(Params(ReportType.JPK_FAS, new DateTime(2024, 3, 1)));

            // Assert.Single returns the one record, and Assert.Same then shows that SaveExported
            // received that same instance.
            var record = Assert.Single(records);
            Assert.Equal(ExportStatus.Completed, finalized.Status);
            Assert.Same(record, saved.Single());
            Assert.Equal("JPK_FA", record.FormCode);
            Assert.Equal((short)4, record.FormVariant);
            Assert.Equal("5260250274", record.TaxPayerNip);
            Assert.StartsWith("JPK_FAS_20240301_20240331_", record.FileName);
            var root = Load(record, "http://jpk.mf.gov.pl/wzor/2022/02/17/02171/");
            Assert.Equal("PLN", Value(root, "Faktura", "KodWaluty"));
            Assert.Equal("1", Value(root, "FakturaCtrl", "LiczbaFaktur"));
            Assert.Equal("123", Value(root, "FakturaCtrl", "WartoscFaktur"));
            Assert.Equal("1.5", Value(root, "FakturaWiersz", "P_8B"));
            Assert.Equal("100", Value(root, "FakturaWierszCtrl", "WartoscWierszyFaktur"));
            Assert.Equal("5260250274", Value(root, "Podmiot1", "IdentyfikatorPodmiotu", "NIP"));
        }

        /// <summary>
        /// With the attendant listing PLN and EUR, the test expects LoadData to run once per
        /// currency and two files to be written, their paths returned in that order.
        /// </summary>
        [Fact]
        public void SplitsJpkFaIntoOneFilePerCurrency()
        {
            var service = Service((c, p) =>
            {
                c.Add(Podmiot());
                c.Add(new JPKFaktura { Waluta = p.Waluta, DataWystawienia = new DateTime(2024, 3, 5), NrDokumentu = "FV/" + p.Waluta, Brutto = 10m });
            }, new Attendant { Currencies = new[] { "PLN", "EUR" } });

            // ExportJpkReportToXmlFile returns the written paths joined by ';', here split back
            // into one path per currency.
            var paths = service.ExportJpkReportToXmlFile(Params(ReportType.JPK_FAZ, new DateTime(2024, 3, 1))).Split(';');

            Assert.Equal(2, paths.Length);
            Assert.Equal(new[] { "PLN", "EUR" }, paths.Select(f => Value(XDocument.Load(f).Root, "Faktura", "KodWaluty")));

            // This service has no SaveExported or Finalize handler. It must still write the file
            // and return its single path, and the currency comes from the default attendant.
            var unsaved = new ExportJpkToXmlService(new Attendant());
            unsaved.DetectData += (s, e) => e.Detected = true;
            unsaved.LoadData += (s, e) => { e.Container.Add(Podmiot()); e.Container.Add(new JPKFaktura { Waluta = e.Parameters.Waluta, DataWystawienia = new DateTime(2024, 3, 5), NrDokumentu = "FV/1", Brutto = 10m }); };
            var path = unsaved.ExportJpkReportToXmlFile(Params(ReportType.JPK_FAS, new DateTime(2024, 3, 1)));
            Assert.Equal("PLN", Value(XDocument.Load(path).Root, "Faktura", "KodWaluty"));
        }

        [Fact]
        public void ExportsJpkKrWithJournalAndAccountControlSums()
        {
            // Two journal rows of 50 and 20 give SumaKwotOperacji 70 and LiczbaWierszyDziennika 2.
            // The one account entry with KwotaWinien 50 gives SumaWinien 50.
            var service = Service((c, p) =>
            {
                c.Add(Podmiot());
                c.Add(new JPKZOiS { KodKonta = "100", OpisKonta = "Kasa", TypKonta = "Bilansowe", KodZespolu = "1", OpisZespolu = "Aktywa", KodKategorii = "10", OpisKategorii = "Kasa", ObrotyWinien = 50m });
                c.Add(new JPKDziennik { NrZapisuDziennika = "1", OpisDziennika = "D", NrDowoduKsiegowego = "KP/1", RodzajDowodu = "KP", DataOperacji = new DateTime(2024, 1, 2), DataDowodu = new DateTime(2024, 1, 2), DataKsiegowania = new DateTime(2024, 1, 2), KodOperatora = "A", OpisOperacji = "Wplata", DziennikKwotaOperacji = 50m });
                c.Add(new JPKDziennik { NrZapisuDziennika = "2", OpisDziennika = "D", NrDowoduKsiegowego = "KW/1", RodzajDowodu = "KW", DataOperacji = new DateTime(2024, 1, 3), DataDowodu = new DateTime(2024, 1, 3), DataKsiegowania = new DateTime(2024, 1, 3), KodOperatora = "A", OpisOperacji = "Wyplata", DziennikKwotaOperacji = 20m });
                c.Add(new JPKKontoZapis { NrZapisu = "1", KodKontaWinien = "100", KwotaWinien = 50m, KodKontaMa = "200", KwotaMa = 50m });
            });

            var record = service.ExportJpkReportToXml(Params(ReportType.JPK_KR, new DateTime(2024, 1, 1))).Single();

            var root = Load(record, "http://jpk.mf.gov.pl/wzor/2016/03/09/03091/");
            Assert.Equal("JPK_KR", record.FormCode);
            Assert.Equal("2", Value(root, "DziennikCtrl", "LiczbaWierszyDziennika"));
            Assert.Equal("70", Value(root, "DziennikCtrl", "SumaKwotOperacji"));
            // The last Dziennik element must have LpZapisuDziennika 2, that is, rows numbered 1
            // and 2 in order.
            Assert.Equal("2", root.Elements().Where(e => e.Name.LocalName == "Dziennik").Last().Elements().First(e => e.Name.LocalName == "LpZapisuDziennika").Value);
            Assert.Equal("50", Value(root, "KontoZapisCtrl", "SumaWinien"));
            // The default currency comes out as PLN, the only currency the default attendant
            // lists.
            Assert.Equal("PLN", Value(root, "Naglowek", "DomyslnyKodWaluty"));

            // Second run, same folder: one journal row and no accounts or account entries, so
            // SumaKwotOperacji must equal that single amount, 50.
            service = Service((c, p) =>
            {
                c.Add(Podmiot());
                c.Add(new JPKDziennik { NrZapisuDziennika = "1", OpisDziennika = "D", NrDowoduKsiegowego = "KP/1", RodzajDowodu = "KP", DataOperacji = new DateTime(2024, 1, 2), DataDowodu = new DateTime(2024, 1, 2), DataKsiegowania = new DateTime(2024, 1, 2), KodOperatora = "A", OpisOperacji = "Wplata", DziennikKwotaOperacji = 50m });
            });
            root = Load(service.ExportJpkReportToXml(Params(ReportType.JPK_KR, new DateTime(2024, 1, 1))).Single(), "http://jpk.mf.gov.pl/wzor/2016/03/09/03091/");
            Assert.Equal("50", Value(root, "DziennikCtrl", "SumaKwotOperacji"));
        }

        [Fact]
        public void ExportsJpkMagWithWarehouseAndSectionControl()
        {
            var service = Service((c, p) =>
            {
                c.Add(Podmiot());
                c.Add(new JPKPZWartosc { NumerPZ = "PZ/1", DataPZ = new DateTime(2024, 2, 1), WartoscPZ = 40m, DataOtrzymaniaPZ = new DateTime(2024, 2, 1), Dostawca = "Hurt" });
                c.Add(new JPKPZWiersz { KodTowaruPZ = "T1", NazwaTowaruPZ = "Towar", IloscPrzyjetaPZ = 2m, JednostkaMiaryPZ = "szt", CenaJednPZ = 20m, WartoscPozycjiPZ = 40m });
            });
            var parameters = Params(ReportType.JPK_MAG, new DateTime(2024, 2, 1));
            // The "&" in the warehouse name must survive XML escaping and read back unchanged in
            // Magazyn.
            parameters.Magazyn = "MAG-1 & Co";

            var record = service.ExportJpkReportToXml(parameters).Single();

            var root = Load(record, "http://jpk.mf.gov.pl/wzor/2016/03/09/03093/");
            Assert.Equal("MAG-1 & Co", Value(root, "Magazyn"));
            Assert.Equal("1", Value(root, "PZ", "PZCtrl", "LiczbaPZ"));
            // Unlike the FA and KR sums, SumaPZ is expected with two decimals, as "40.00".
            Assert.Equal("40.00", Value(root, "PZ", "PZCtrl", "SumaPZ"));
        }

        [Fact]
        public void ExportsJpkWbWithBalancesComputedFromRows()
        {
            // Opening balance 100 plus rows of +50 and -20 gives a closing balance of 130, and the
            // last row's running SaldoOperacji is also 130. The negative row counts under
            // SumaObciazen as -20, the positive one under SumaUznan as 50.
            var service = Service((c, p) =>
            {
                c.Add(Podmiot());
                c.Add(new JPKSalda { SaldoPoczatkowe = 100m });
                c.Add(new JPKWyciagWiersz { DataOperacji = new DateTime(2024, 4, 2), NazwaPodmiotu = "A", OpisOperacji = "Wplyw", KwotaOperacji = 50m });
                c.Add(new JPKWyciagWiersz { DataOperacji = new DateTime(2024, 4, 3), NazwaPodmiotu = "B", OpisOperacji = "Oplata", KwotaOperacji = -20m });
            }, new Attendant { Currencies = new[] { "fc_PLN" } });
            var parameters = Params(ReportType.JPK_WB, new DateTime(2024, 4, 1));
            parameters.NumerRachunku = "PL61109010140000071219812874";

            var record = service.ExportJpkReportToXml(parameters).Single();

            var root = Load(record, "http://jpk.mf.gov.pl/wzor/2016/03/09/03092/");
            Assert.Equal("PLN", Value(root, "Naglowek", "DomyslnyKodWaluty"));
            Assert.Equal("PL61109010140000071219812874", Value(root, "NumerRachunku"));
            Assert.Equal("130", Value(root, "Salda", "SaldoKoncowe"));
            Assert.Equal("130", root.Elements().Last(e => e.Name.LocalName == "WyciagWiersz").Elements().First(e => e.Name.LocalName == "SaldoOperacji").Value);
            Assert.Equal("2", Value(root, "WyciagCtrl", "LiczbaWierszy"));
            Assert.Equal("-20", Value(root, "WyciagCtrl", "SumaObciazen"));
            Assert.Equal("50", Value(root, "WyciagCtrl", "SumaUznan"));
        }

        [Fact]
        public void ExportsJpkPkpirWithRowNumbersAndIncomeSum()
        {
            // Incomes of 300 and 200 give SumaPrzychodow 500 over two rows.
            var service = Service((c, p) =>
            {
                c.Add(Podmiot());
                c.Add(new JPKPKPIRInfo { SpisZNaturyPoczatekRoku = 1m });
                c.Add(new JPKPKPIRWiersz { DataZdarzenia = new DateTime(2024, 5, 2), NrDowodu = "1", KontrahentFirma = "K", KontrahentAdres = "A", OpisZdarzenia = "Sprzedaz", PrzychodRazem = 300m });
                c.Add(new JPKPKPIRWiersz { DataZdarzenia = new DateTime(2024, 5, 3), NrDowodu = "2", KontrahentFirma = "K", KontrahentAdres = "A", OpisZdarzenia = "Sprzedaz", PrzychodRazem = 200m });
            });

            var record = service.ExportJpkReportToXml(Params(ReportType.JPK_PKPIR, new DateTime(2024, 5, 1))).Single();

            var root = Load(record, "http://jpk.mf.gov.pl/wzor/2016/10/26/10262/");
            Assert.Equal("2", Value(root, "PKPIRCtrl", "LiczbaWierszy"));
            Assert.Equal("500", Value(root, "PKPIRCtrl", "SumaPrzychodow"));
            // The first NIP in the document must be in the DefinicjeTypy namespace, not the JPK
            // root namespace, which is why Value ignores namespaces.
            var nip = root.Descendants().First(e => e.Name.LocalName == "NIP");
            Assert.Equal("http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", nip.Name.NamespaceName);
        }

        /// <summary>
        /// The start of the period picks the form. November 2021 gives variant 1, April 2022
        /// (JPK_V7K) gives variant 2 and February 2026 gives variant 3, each with its own root
        /// namespace. The boolean picks OsobaFizyczna or OsobaNiefizyczna as the only child of
        /// Podmiot1.
        /// </summary>
        [Theory]
        [InlineData(ReportType.JPK_V7M, "2021-11-01", "http://crd.gov.pl/wzor/2020/05/08/9393/", "1", false)]
        [InlineData(ReportType.JPK_V7K, "2022-04-01", "http://crd.gov.pl/wzor/2021/12/27/11149/", "2", true)]
        [InlineData(ReportType.JPK_V7M, "2026-02-01", "http://crd.gov.pl/wzor/2025/12/19/14090/", "3", false)]
        public void ExportsJpkV7InTheFormOfThePeriod(ReportType type, string period, string ns, string variant, bool naturalPerson)
        {
            var service = Service((c, p) =>
            {
                c.Add(Podmiot());
                // The declaration field P_10 is set as the double 100.0 and must be written as
                // "100".
                c.SetFieldValue(new JpkFieldValue("P_10", 100.0));
                c.SetLastField();
                // The sales rows carry VAT 23 and 8, so PodatekNalezny must be 31. The purchase
                // row's 10 gives PodatekNaliczony 10. The rows are dated January 2022 in every
                // case, yet both sales rows are counted for every period.
                c.Add(new JpkV7SprzedazWiersz { NrKontrahenta = "1", NazwaKontrahenta = "K", DowodSprzedazy = "FV/1", DataWystawienia = new DateTime(2022, 1, 3), DataSprzedazy = new DateTime(2022, 1, 3), NettoPodstawowa = 100m, VatPodstawowa = 23m });
                // A row with null GTU and procedure marks still counts among the sales rows.
                c.Add(new JpkV7SprzedazWiersz { NrKontrahenta = "2", NazwaKontrahenta = "K", DowodSprzedazy = "FV/2", DataWystawienia = new DateTime(2022, 1, 3), DataSprzedazy = new DateTime(2022, 1, 3), NettoObnizona1 = 100m, VatObnizona1 = 8m, GTU = null, OznaczeniaProcedur = null });
                c.Add(new JpkV7ZakupWiersz { NrDostawcy = "3", NazwaDostawcy = "D", DowodZakupu = "Z/1", DataZakupu = new DateTime(2022, 1, 4), VatTowaryUslugi = 10m, OznaczeniaProcedur = null });
            });
            var parameters = new JpkV7ExportParams
            {
                Type = type, DataOd = DateTime.Parse(period), DataDo = DateTime.Parse(period).AddMonths(1).AddDays(-1), KodUrzedu = "1471",
                NazwaSystemu = "Test", Folder = folder, IncludeDeclarationData = true, IncludeEvidenceData = true,
                SubjectData = new JpkSubjectData { IsNaturalPerson = naturalPerson, NaturalPersonFirstName = "Jan", NaturalPersonSurname = "Nowak", NaturalPersonBirthDate = new DateTime(1980, 1, 1), Email = "jan@firma.pl" }
            };

            var record = service.ExportJpkReportToXml(parameters).Single();

            var root = Load(record, ns);
            Assert.Equal(variant, Value(root, "Naglowek", "WariantFormularza"));
            Assert.Equal(type.ToString(), record.SystemCode);
            Assert.Equal(naturalPerson, record.OsobaFizyczna);
            // The file name is built from the type, the period as yyyyMM and "_Zl_DeklEw_", for
            // example "JPK_V7M_202111_Zl_DeklEw_".
            Assert.StartsWith(type + "_" + DateTime.Parse(period).ToString("yyyyMM") + "_Zl_DeklEw_", record.FileName);
            Assert.Equal(naturalPerson ? "OsobaFizyczna" : "OsobaNiefizyczna", root.Element(XName.Get("Podmiot1", ns)).Elements().Single().Name.LocalName);
            Assert.Equal("100", Value(root, "Deklaracja", "PozycjeSzczegolowe", "P_10"));
            Assert.Equal("2", Value(root, "Ewidencja", "SprzedazCtrl", "LiczbaWierszySprzedazy"));
            Assert.Equal("31", Value(root, "Ewidencja", "SprzedazCtrl", "PodatekNalezny"));
            Assert.Equal("10", Value(root, "Ewidencja", "ZakupCtrl", "PodatekNaliczony"));
            // April 2022 falls in the second quarter, so the quarterly form must carry Kwartal 2.
            if (type == ReportType.JPK_V7K)
                Assert.Equal("2", Value(root, "Deklaracja", "Naglowek", "Kwartal"));
        }

        [Fact]
        public void ExportsDepositVatOfTheNewestV7FormWithGrosze()
        {
            // Only evidence is requested and the subject is not a natural person. February 2026
            // selects the newest form, whose namespace Load checks.
            var service = Service((c, p) =>
            {
                c.Add(Podmiot());
                c.Add(new JpkV7SprzedazWiersz { NrKontrahenta = "1", NazwaKontrahenta = "K", DowodSprzedazy = "FV/1", DataWystawienia = new DateTime(2026, 2, 3), VatPobranaKaucja = 12.34m });
            });
            var parameters = new JpkV7ExportParams
            {
                Type = ReportType.JPK_V7M, DataOd = new DateTime(2026, 2, 1), DataDo = new DateTime(2026, 2, 28), KodUrzedu = "1471",
                NazwaSystemu = "Test", Folder = folder, IncludeEvidenceData = true, SubjectData = new JpkSubjectData { Email = "jan@firma.pl" }
            };

            var root = Load(service.ExportJpkReportToXml(parameters).Single(), "http://crd.gov.pl/wzor/2025/12/19/14090/");

            Assert.Equal("12.34", Value(root, "Ewidencja", "SprzedazWiersz", "K_360"));
            // A deposit VAT of 12.34 is written in K_360 as it stands and lowers the tax due to
            // -12.34, keeping both decimal places.
            Assert.Equal("-12.34", Value(root, "Ewidencja", "SprzedazCtrl", "PodatekNalezny"));
        }

        [Fact]
        public void ReportsNoDataWithoutWritingFiles()
        {
            // With detection off, the export returns null and finishes as NoData with ShowGUI set.
            var service = Service((c, p) => c.Add(Podmiot()), detected: false);

            Assert.Null(service.ExportJpkReportToXml(Params(ReportType.JPK_KR, new DateTime(2024, 1, 1))));
            Assert.Equal(ExportStatus.NoData, finalized.Status);
            Assert.True(finalized.ShowGUI);

            service = Service((c, p) => c.Add(Podmiot()));
            var parameters = Params(ReportType.JPK_FAS, new DateTime(2024, 1, 1));
            // Here detection succeeds but the warehouse is "NoDataNO", and the test expects
            // SilentNoData. Neither run may leave a file behind.
            parameters.Magazyn = "NoDataNO";
            Assert.Null(service.ExportJpkReportToXml(parameters));
            Assert.Equal(ExportStatus.SilentNoData, finalized.Status);
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void CancelledExportWritesNothing()
        {
            var service = Service((c, p) => c.Add(Podmiot()));
            // SavingJPKReport sets CancelExportProces. The out flag must then be true, no record
            // returned, the final status anything but Completed, and the folder empty.
            service.SavingJPKReport += (s, p) => p.CancelExportProces = true;

            var records = service.ExportJpkReportsToXml(new[] { Params(ReportType.JPK_KR, new DateTime(2024, 1, 1)) }, out var canceled);

            Assert.True(canceled);
            Assert.Empty(records);
            Assert.NotEqual(ExportStatus.Completed, finalized.Status);
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void FailedLoadDeletesIncompleteFileAndReportsFailure()
        {
            // The loader adds the subject and then throws. The service must report Failed, pass
            // that exception to Finalize and delete the partly written file.
            var service = Service((c, p) => { c.Add(Podmiot()); throw new InvalidOperationException("ERP"); });

            service.ExportJpkReportToXml(Params(ReportType.JPK_KR, new DateTime(2024, 1, 1)));

            Assert.Equal(ExportStatus.Failed, finalized.Status);
            Assert.Equal("ERP", finalized.Exception.Message);
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
