/*
 * Runs three exports through ExportJpkToXmlService into one folder: a V7M month with declaration
 * and evidence data, a JPK_KR year with a control type, and a JPK_VAT month. Four event handlers
 * serve every run: DetectData is always answered yes, LoadData fills the container by report type,
 * SaveExported prints the form code and path of each saved record, and Finalize reports any
 * exception. The nested Attendant answers the service's parameter queries.
 */
using System;
using System.Collections.Generic;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Interface;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Services;

namespace JpkExample
{
    /// <summary>
    /// Export of structured JPK reports to XML files (ExportJpkToXmlService): the ERP side supplies the data through the handlers.
    /// </summary>
    internal static class ExportToXmlExample
    {
        /// <summary>
        /// Fixed answers: no recent schema, and the one currency PLN for any parameters.
        /// </summary>
        private class Attendant : IJpkParametersAttendant
        {
            public bool UseRecentSchema() => false;
            public IEnumerable<string> GetCurrencies(JpkExportParams parameters) => new[] { "PLN" };
        }

        public static void Run(string folder)
        {
            var service = new ExportJpkToXmlService(new Attendant());
            // The handlers are attached before the first export, so all three runs use them.
            service.DetectData += (s, e) => e.Detected = true;
            service.LoadData += (s, e) => Load(e.Container, e.Parameters);
            service.SaveExported += (s, e) => Console.WriteLine("{0}: {1}", e.Record.FormCode, e.Record.FullFilePath);
            // Only a non-null Exception is written, to standard error.
            service.Finalize += (s, e) => { if (e.Exception != null) Console.Error.WriteLine(e.Exception); };

            // Only this run sets IncludeDeclarationData, IncludeEvidenceData and SubjectData
            // contact details.
            service.ExportJpkReportToXml(new JpkV7ExportParams
            {
                Type = ReportType.JPK_V7M, DataOd = new DateTime(2024, 1, 1), DataDo = new DateTime(2024, 1, 31),
                KodUrzedu = "1471", NazwaSystemu = "JpkExample", Folder = folder,
                IncludeDeclarationData = true, IncludeEvidenceData = true,
                SubjectData = new JpkSubjectData { Email = "biuro@firma.pl", Telephone = "221234567" }
            });
            // Only this run covers a full year and sets ControlType.
            service.ExportJpkReportToXml(new JpkExportParams
            {
                Type = ReportType.JPK_KR, DataOd = new DateTime(2024, 1, 1), DataDo = new DateTime(2024, 12, 31),
                KodUrzedu = "1471", NazwaSystemu = "JpkExample", Folder = folder, ControlType = ControlType.JPKAH
            });
            service.ExportJpkReportToXml(new JpkExportParams
            {
                Type = ReportType.JPK_VAT, DataOd = new DateTime(2018, 3, 1), DataDo = new DateTime(2018, 3, 31),
                KodUrzedu = "1471", NazwaSystemu = "JpkExample", Folder = folder
            });
        }

        /// <summary>
        /// Built anew on each call, so every export gets its own subject; NIP and full name repeat
        /// inside IdentyfikatorPodmiotu.
        /// </summary>
        private static JPKPodmiot Podmiot() => new JPKPodmiot
        {
            NIP = "5260250274",
            PelnaNazwa = "Firma Przykladowa Sp. z o.o.",
            IdentyfikatorPodmiotu = new TIdentyfikatorOsobyNiefizycznej { NIP = "5260250274", PelnaNazwa = "Firma Przykladowa Sp. z o.o." },
            AdresPodmiotu = new TAdresPolski
            {
                KodKraju = "PL", Wojewodztwo = "mazowieckie", Powiat = "Warszawa", Gmina = "Warszawa", Ulica = "Prosta",
                NrDomu = "1", Miejscowosc = "Warszawa", KodPocztowy = "00-001", Poczta = "Warszawa"
            }
        };

        private static void Load(ExportDataContainer container, JpkExportParams parameters)
        {
            // The subject goes in first for every report type.
            container.Add(Podmiot());
            if (parameters.Type == ReportType.JPK_V7M)
            {
                // The field values match the sales row below: P_19 holds its net 1000 and P_20 its
                // VAT 230, which is 23 percent of the net.
                container.SetFieldValue(new JpkFieldValue("P_19", 1000m));
                container.SetFieldValue(new JpkFieldValue("P_20", 230m));
                // SetLastField follows the last field value and comes before the rows; the
                // purchase row's 46 VAT on 200 net is also 23 percent.
                container.SetLastField();
                container.Add(new JpkV7SprzedazWiersz { NrKontrahenta = "1132304965", NazwaKontrahenta = "Klient S.A.", DowodSprzedazy = "FV/1/2024", DataWystawienia = new DateTime(2024, 1, 10), DataSprzedazy = new DateTime(2024, 1, 10), NettoPodstawowa = 1000m, VatPodstawowa = 230m });
                container.Add(new JpkV7ZakupWiersz { NrDostawcy = "7740001454", NazwaDostawcy = "Dostawca Sp. z o.o.", DowodZakupu = "F/77/2024", DataZakupu = new DateTime(2024, 1, 12), NettoTowaryUslugi = 200m, VatTowaryUslugi = 46m });
            }
            else if (parameters.Type == ReportType.JPK_VAT)
            {
                // The JPK_VAT rows hold buyer and issuer addresses as single strings.
                container.Add(new JPKSprzedazWiersz { NrKontrahenta = "1132304965", NazwaNabywcy = "Klient S.A.", AdresNabywcy = "Warszawa, Prosta 2", NrDokumentu = "FV/3/2018", DataWystawienia = new DateTime(2018, 3, 9), NettoPodstawowa = 1000m, VatPodstawowa = 230m });
                container.Add(new JPKZakupWiersz { NrIdWystawcy = "7740001454", NazwaWystawcy = "Dostawca Sp. z o.o.", AdresWystawcy = "Plock, Chemikow 7", NrFaktury = "F/21/2018", DataZakupu = new DateTime(2018, 3, 12), NettoTowaryUslugi = 200m, VatTowaryUslugi = 46m });
            }
            else
            {
                // Any other type, here JPK_KR, gets ledger data that agrees: the account 100
                // turnover and balance, the journal amount and both entry sides are all 500.
                container.Add(new JPKZOiS { KodKonta = "100", OpisKonta = "Kasa", TypKonta = "Bilansowe", KodZespolu = "1", OpisZespolu = "Aktywa", KodKategorii = "10", OpisKategorii = "Kasa", ObrotyWinien = 500m, SaldoWinien = 500m });
                container.Add(new JPKDziennik { NrZapisuDziennika = "1/2024", OpisDziennika = "Kasa", NrDowoduKsiegowego = "KP/1", RodzajDowodu = "KP", DataOperacji = new DateTime(2024, 1, 2), DataDowodu = new DateTime(2024, 1, 2), DataKsiegowania = new DateTime(2024, 1, 2), KodOperatora = "ADM", OpisOperacji = "Wplata do kasy", DziennikKwotaOperacji = 500m });
                container.Add(new JPKKontoZapis { NrZapisu = "1/2024", KodKontaWinien = "100", KwotaWinien = 500m, KodKontaMa = "130", KwotaMa = 500m });
            }
        }
    }
}
