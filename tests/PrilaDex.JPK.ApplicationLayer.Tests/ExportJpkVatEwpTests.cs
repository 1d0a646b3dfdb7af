/*
 * Exports JPK_VAT and JPK_EWP files end to end through ExportJpkToXmlService, then reads back the
 * written XML file and the one record the service saved. Export wires the service's events so that
 * detection always succeeds, loading adds a fixed subject followed by the test's own rows, and
 * each saved record is collected. Each test instance gets its own temporary folder, created in the
 * constructor and deleted with its contents in Dispose. Children and Value match elements by local
 * name only, so the same path lookups work under every schema namespace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Services;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    public class ExportJpkVatEwpTests : IDisposable
    {
        /// <summary>
        /// Root namespaces of the older and newer JPK_VAT schema versions; tests tell the chosen
        /// version by the root element's namespace.
        /// </summary>
        private const string Vat2 = "http://jpk.mf.gov.pl/wzor/2016/10/26/10261/";
        private const string Vat3 = "http://jpk.mf.gov.pl/wzor/2017/11/13/1113/";
        /// <summary>
        /// Namespace of the shared defined types; tests check that elements such as PelnaNazwa and
        /// Miejscowosc are written in it.
        /// </summary>
        private const string Etd = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into a fresh GUID-named
        /// folder and Dispose removes only that one.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jpk_e2_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set by the Finalize handler and read by Export right after the export call returns, so
        /// Export relies on Finalize having been raised by then.
        /// </summary>
        private FinalizeEventArgs finalized;

        public ExportJpkVatEwpTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// The period always spans one calendar month: DataDo is one month after DataOd minus one
        /// day, so a start on the 1st of a 31-day month gives the 31st. NumerKolejny is fixed at 2,
        /// and the Attendant's Recent flag is passed on to the service.
        /// </summary>
        private JpkReportRecord Export(ReportType type, DateTime from, Action<ExportDataContainer> load, bool recent = false, bool korekta = false)
        {
            var records = new List<JpkReportRecord>();
            var service = new ExportJpkToXmlService(new ExportJpkToXmlTests.Attendant { Recent = recent });
            service.DetectData += (s, e) => e.Detected = true;
            // The subject is added before the caller's rows, so every export has a Podmiot1 no
            // matter what load supplies.
            service.LoadData += (s, e) => { e.Container.Add(ExportJpkToXmlTests.Podmiot()); load(e.Container); };
            service.SaveExported += (s, e) => records.Add(e.Record);
            service.Finalize += (s, e) => finalized = e;
            service.ExportJpkReportToXml(new JpkExportParams
            {
                Type = type, DataOd = from, DataDo = from.AddMonths(1).AddDays(-1), KodUrzedu = "1471", NazwaSystemu = "Test",
                Folder = folder, Korekta = korekta, NumerKolejny = 2
            });
            Assert.Null(finalized.Exception);
            // Single throws when no record or more than one record was saved, so every export must
            // produce exactly one file.
            return records.Single();
        }

        private static XElement[] Children(XElement e, string name) => e.Elements().Where(x => x.Name.LocalName == name).ToArray();

        /// <summary>
        /// Walks the path one level at a time, taking the first child with each local name; First
        /// throws if a step is missing, which fails the test.
        /// </summary>
        private static string Value(XElement e, params string[] path)
        {
            foreach (var name in path)
                e = Children(e, name).First();
            return e.Value;
        }

        /// <summary>
        /// Only the basic-rate net and VAT amounts are set, and these come out as K_19 and K_20 in
        /// the written row.
        /// </summary>
        private static JPKSprzedazWiersz Sale(decimal netto, decimal vat) => new JPKSprzedazWiersz
        {
            NrKontrahenta = "1132304965", NazwaNabywcy = "Klient", AdresNabywcy = "Prosta 1", NrDokumentu = "FV/1",
            DataWystawienia = new DateTime(2018, 2, 5), NettoPodstawowa = netto, VatPodstawowa = vat
        };

        [Fact]
        public void ExportsJpkVatWithRowsAndControlSumsInSchemaOrder()
        {
            var record = Export(ReportType.JPK_VAT, new DateTime(2018, 2, 1), c =>
            {
                c.Add(Sale(100m, 23m));
                c.Add(Sale(200m, 46m));
                c.Add(new JPKZakupWiersz { NrIdWystawcy = "7740001454", NazwaWystawcy = "Dostawca", AdresWystawcy = "Krotka 2", NrFaktury = "F/9", DataZakupu = new DateTime(2018, 2, 7), NettoTowaryUslugi = 50m, VatTowaryUslugi = 11.5m });
            }, korekta: true);

            var root = XDocument.Load(record.FullFilePath).Root;
            Assert.Equal(XName.Get("JPK", Vat3), root.Name);
            // Each group of rows is followed by its own control element, with sales before
            // purchases, and the header and subject come first.
            Assert.Equal(new[] { "Naglowek", "Podmiot1", "SprzedazWiersz", "SprzedazWiersz", "SprzedazCtrl", "ZakupWiersz", "ZakupCtrl" }, root.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("JPK_VAT (3)", root.Element(XName.Get("Naglowek", Vat3)).Element(XName.Get("KodFormularza", Vat3)).Attribute("kodSystemowy").Value);
            // With korekta set, the newer schema writes CelZlozenia as 2, while a normal filing
            // gets 0 (see the theory below).
            Assert.Equal("2", Value(root, "Naglowek", "CelZlozenia"));
            Assert.Equal("2018-02-01", Value(root, "Naglowek", "DataOd"));
            Assert.Equal("Test", Value(root, "Naglowek", "NazwaSystemu"));
            Assert.Equal(new[] { "LpSprzedazy", "NrKontrahenta", "NazwaKontrahenta", "AdresKontrahenta", "DowodSprzedazy", "DataWystawienia", "K_19", "K_20" },
                Children(root, "SprzedazWiersz")[1].Elements().Select(e => e.Name.LocalName));
            // LpSprzedazy numbers the rows from 1, so the second row gets 2.
            Assert.Equal("2", Value(Children(root, "SprzedazWiersz")[1], "LpSprzedazy"));
            Assert.Equal("46.00", Value(Children(root, "SprzedazWiersz")[1], "K_20"));
            // The control sum adds the VAT of both sales, 23 + 46 = 69, written with two decimal
            // places.
            Assert.Equal("69.00", Value(root, "SprzedazCtrl", "PodatekNalezny"));
            Assert.Equal("Dostawca", Value(root, "ZakupWiersz", "NazwaDostawcy"));
            Assert.Equal("11.50", Value(root, "ZakupCtrl", "PodatekNaliczony"));
            Assert.Equal(JpkSubmittingPurpose.Correction, record.SubmittingPurpose);
            // Sequence comes from NumerKolejny, which Export always sets to 2.
            Assert.Equal((short)2, record.Sequence);
            Assert.Equal("JPK_VAT", record.SystemCode);
        }

        [Theory]
        [InlineData("2017-06-01", false, Vat2, "IdentyfikatorPodmiotu")]
        [InlineData("2018-01-01", false, Vat3, "NIP")]
        [InlineData("2017-06-01", true, Vat3, "NIP")]
        public void ChoosesJpkVatSchemaVersionByPeriodUnlessRecentIsAsked(string period, bool recent, string ns, string firstOfPodmiot)
        {
            // A period before the newer schema's start gets the older namespace with
            // IdentyfikatorPodmiotu first in Podmiot1. A later period, or any period with recent
            // set, gets the newer namespace with NIP first.
            var record = Export(ReportType.JPK_VAT, DateTime.Parse(period), c => c.Add(Sale(100m, 23m)), recent);

            var root = XDocument.Load(record.FullFilePath).Root;
            Assert.Equal(XName.Get("JPK", ns), root.Name);
            Assert.Equal(firstOfPodmiot, root.Element(XName.Get("Podmiot1", ns)).Elements().First().Name.LocalName);
            // Purpose code for a normal filing differs by version: 0 in the newer schema and 1 in
            // the older one. FormVariant likewise records 3 or 2.
            Assert.Equal(ns == Vat3 ? "0" : "1", Value(root, "Naglowek", "CelZlozenia"));
            Assert.Equal(ns == Vat3 ? (short)3 : (short)2, record.FormVariant);
            // Only the older version carries the default currency code and puts PelnaNazwa in the
            // shared-types namespace.
            if (ns == Vat2)
            {
                Assert.Equal("PLN", Value(root, "Naglowek", "DomyslnyKodWaluty"));
                Assert.Equal(Etd, root.Descendants().First(e => e.Name.LocalName == "PelnaNazwa").Name.NamespaceName);
            }
        }

        [Fact]
        public void LeavesOutOptionalElementsThatAreEmpty()
        {
            // The first row has zero basic-rate amounts but an exempt net amount and a sale date.
            // The second row has no buyer address.
            var sale = Sale(0m, 0m);
            sale.NettoZwolniona = 10m;
            sale.DataSprzedazy = new DateTime(2018, 2, 3);
            var noDate = Sale(100m, 23m);
            noDate.AdresNabywcy = null;

            var record = Export(ReportType.JPK_VAT, new DateTime(2018, 2, 1), c => { c.Add(sale); c.Add(noDate); });

            var rows = Children(XDocument.Load(record.FullFilePath).Root, "SprzedazWiersz");
            // Skip(5) passes the number, contractor id, name, address and document fields. The
            // zero K_19/K_20 pair is left out, and only K_10 remains after the two dates.
            Assert.Equal(new[] { "DataWystawienia", "DataSprzedazy", "K_10" }, rows[0].Elements().Skip(5).Select(e => e.Name.LocalName));
            Assert.Equal("2018-02-03", Value(rows[0], "DataSprzedazy"));
            // Skip(4) here because the null address drops AdresKontrahenta, which moves the
            // remaining elements up by one.
            Assert.Equal(new[] { "DataWystawienia", "K_19", "K_20" }, rows[1].Elements().Skip(4).Select(e => e.Name.LocalName));
            Assert.DoesNotContain(rows[1].Elements(), e => e.Name.LocalName == "AdresKontrahenta");
        }

        [Theory]
        [InlineData("2021-06-01", "http://jpk.mf.gov.pl/wzor/2020/12/22/12221/", "K_12", "110.00")]
        [InlineData("2022-06-01", "http://jpk.mf.gov.pl/wzor/2021/12/15/12151/", "K_14", "111.00")]
        public void ExportsJpkEwpWithIncomeSummedByTheRatesOfTheVersion(string period, string ns, string total, string sum)
        {
            // The income row has 100 at one rate, 10 at another and 1 at a third. The older EWP
            // version's total in K_12 is 100 + 10 = 110.00, while the newer version's total in
            // K_14 also counts the 1 and gives 111.00.
            var record = Export(ReportType.JPK_EWP, DateTime.Parse(period), c =>
            {
                c.Add(new JPKEWPWiersz { DataWpisu = DateTime.Parse(period), DataPrzychodu = DateTime.Parse(period), NrDowodu = "R/1", KwotaStawki17 = 100m, KwotaStawki3 = 10m, KwotaStawki14 = 1m });
                c.Add(new JPKEWPWykaz { DataNabycia = new DateTime(2020, 1, 1), DataPrzyjecia = new DateTime(2020, 1, 2), DokumentNabycia = "F/1", SrodekTrwaly = "Samochod", SymbolKlasyfikacji = "741", WartoscPoczatkowa = 5000m, StawkaAmortyzacyjna = 20m });
            });

            var root = XDocument.Load(record.FullFilePath).Root;
            Assert.Equal(XName.Get("JPK", ns), root.Name);
            Assert.Equal(new[] { "Naglowek", "Podmiot1", "EWPWiersz", "EWPCtrl", "Wykaz", "WykazCtrl" }, root.Elements().Select(e => e.Name.LocalName));
            Assert.Equal(sum, Value(root, "EWPWiersz", total));
            Assert.Equal(sum, Value(root, "EWPCtrl", "SumaPrzychodow"));
            // The asset list numbers its rows from 1, and its control sums the initial values,
            // here one asset worth 5000.00.
            Assert.Equal("1", Value(root, "Wykaz", "LpWiersza"));
            Assert.Equal("5000.00", Value(root, "WykazCtrl", "SumaWartosci"));
            Assert.Equal(Etd, root.Descendants().First(e => e.Name.LocalName == "Miejscowosc").Name.NamespaceName);
            // The subject's address is written in the shared-types namespace without a Poczta
            // element.
            Assert.DoesNotContain(root.Descendants(), e => e.Name.LocalName == "Poczta");
            Assert.Equal("JPK_EWP", record.FormCode);
        }
    }
}
