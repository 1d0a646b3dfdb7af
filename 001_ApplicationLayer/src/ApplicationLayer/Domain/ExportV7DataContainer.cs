/*
 * Builds a JPK_V7M or JPK_V7K export. GetData picks the form class by report type and period. Use
 * fills NaglowekV7, mirrors it into Naglowek and writes it, and Add(JPKPodmiot) writes either a
 * natural-person or a non-natural-person subject. SetFieldValue fills declaration positions by
 * reflection, and SetLastField writes the declaration. Evidence rows then go inside an Ewidencja
 * element, sales before purchases: SprzedazCtrl is written when the first purchase arrives or at
 * CollectEnd, and ZakupCtrl is written at CollectEnd.
 */
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Schema;
using System;
using System.Linq;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExportV7DataContainer : ExportDataContainer
    {
        /// <summary>
        /// The counters hold the next number to assign and start at 1, so after n rows they equal n
        /// + 1. numerZakup == 1 means no purchase row has been written yet.
        /// </summary>
        protected int numerZakup;
        protected int numerSprzedaz;
        protected JpkV7ExportParams parameters;

        /// <summary>
        /// The field is static, so every GetData call overwrites it for all instances.
        /// </summary>
        public static int formNumber;
        /// <summary>
        /// Records whether the Ewidencja start tag has been written. It is reset in Use.
        /// </summary>
        private bool evidenceElementStarted;

        public ExportV7DataContainer(ReportType type, DateTime period) : base(GetData(type, period))
        {
            numerZakup = 1;
            numerSprzedaz = 1;
        }
        
        public static JpkXmlBaseDataV7 GetData(ReportType type, DateTime period )
        {
            // Periods before 2022-01-01 give 1, periods before 2026-02-01 give 2, and later ones
            // give 3. For example, JPK_V7M for 2023 resolves
            // "PrilaDex.JPK.ApplicationLayer.Schema.JPK_V7M_2". Every type other than JPK_V7M maps
            // to the V7K class, and the built name must be resolvable by Type.GetType.
            if (period.CompareTo(new DateTime(2022, 1, 1)) < 0)
            {
                formNumber = 1;
            }
            else
            {
                if (period.CompareTo(new DateTime(2026, 2, 1)) < 0)
                {
                    formNumber = 2;
                }
                else
                {
                    formNumber = 3;
                }
            }
            return (JpkXmlBaseDataV7)Activator.CreateInstance(Type.GetType(String.Format("{0}_{1}",
                type.Equals(ReportType.JPK_V7M) ? "PrilaDex.JPK.ApplicationLayer.Schema.JPK_V7M" : "PrilaDex.JPK.ApplicationLayer.Schema.JPK_V7K",
                formNumber)));
        }

        public JpkXmlBaseDataV7 JpkData { get { return (JpkXmlBaseDataV7)this.data; } }

        public override void Use(JpkExportParams parameters)
        {
            base.Use(parameters);
            // The explicit cast throws InvalidCastException unless V7-specific parameters are
            // passed.
            this.parameters = (JpkV7ExportParams)parameters;
            evidenceElementStarted = false;
            var naglowekV7 = this.JpkData.NaglowekV7;
            var now = DateTime.Now;
            // Subtracting the remainder of ticks per second truncates to whole seconds, so
            // 12:00:05.73 becomes 12:00:05. Rebuilding from ticks gives a DateTime with Kind
            // Unspecified.
            naglowekV7.DataWytworzeniaJPK = new DateTime(now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)).Ticks);
            naglowekV7.NazwaSystemu = parameters.NazwaSystemu;
            // CelZlozenia is "2" for a correction and "1" otherwise. The position is always P_7.
            naglowekV7.CelZlozenia.CelZlozenia = parameters.Korekta ? "2" : "1"; naglowekV7.CelZlozenia.poz = "P_7";
            naglowekV7.KodUrzedu = parameters.KodUrzedu;
            naglowekV7.Rok = parameters.DataOd.Year.ToString();
            if (this.JpkData.DeklaracjaV7K != null)
            {
                // The quarter is derived from the start month. For example, month 5 gives (4 / 3)
                // + 1 = 2.
                this.JpkData.DeklaracjaV7K.NaglowekDeklV7K.Kwartal = ((parameters.DataOd.Month - 1) / 3 + 1).ToString();
            }
            naglowekV7.Miesiac = parameters.DataOd.Month.ToString();

            // Naglowek receives copies of the NaglowekV7 values, with the creation time as text to
            // the second. Only NaglowekV7 is written to the file.
            this.JpkData.Naglowek.DataWytworzeniaJPK = naglowekV7.DataWytworzeniaJPK.ToString("yyyy-MM-ddTHH:mm:ss");
            this.JpkData.Naglowek.KodFormularza.Value = naglowekV7.KodFormularza.Value;
            this.JpkData.Naglowek.KodFormularza.kodSystemowy = naglowekV7.KodFormularza.kodSystemowy;
            this.JpkData.Naglowek.CelZlozenia = naglowekV7.CelZlozenia.CelZlozenia;
            this.JpkData.Naglowek.WariantFormularza = naglowekV7.WariantFormularza;
            this.file.SerializeElement(naglowekV7);
        }

        public override void Add(JPKPodmiot podmiot)
        {
            this.JpkData.Podmiot = podmiot;
            // Only one of the two subject variants is set. Both get NIP from podmiot and telephone
            // and email from parameters. The natural person takes names and birth date from
            // parameters, and the other variant takes PelnaNazwa from podmiot.
            if (parameters.IsNaturalPerson)
            {
                this.JpkData.PodmiotV7.OsobaFizyczna = new TOsobaFizycznaV7();
                this.JpkData.PodmiotV7.OsobaFizyczna.NIP = podmiot.NIP;
                this.JpkData.PodmiotV7.OsobaFizyczna.ImiePierwsze = parameters.NaturalPersonFirstName;
                this.JpkData.PodmiotV7.OsobaFizyczna.Nazwisko = parameters.NaturalPersonSurname;
                this.JpkData.PodmiotV7.OsobaFizyczna.DataUrodzenia = parameters.NaturalPersonBirthDate;
                this.JpkData.PodmiotV7.OsobaFizyczna.Telefon = parameters.Telephone;
                this.JpkData.PodmiotV7.OsobaFizyczna.Email = parameters.Email;
            }
            else
            {
                this.JpkData.PodmiotV7.OsobaNiefizyczna = new TOsobaNiefizycznaV7();
                this.JpkData.PodmiotV7.OsobaNiefizyczna.NIP = podmiot.NIP;
                this.JpkData.PodmiotV7.OsobaNiefizyczna.PelnaNazwa = podmiot.PelnaNazwa;
                this.JpkData.PodmiotV7.OsobaNiefizyczna.Telefon = parameters.Telephone;
                this.JpkData.PodmiotV7.OsobaNiefizyczna.Email = parameters.Email;
            }
            this.file.SerializeElement(this.JpkData.PodmiotV7);
        }

        public override void SetFieldValue(JpkFieldValue field)
        {
            var fieldInfo = typeof(JpkV7PozycjeSzczegolowe).GetField(field.Name); // sprawdzamy czy istnieje pole o wskazanej nazwie w klasie JpkV7PozycjeSzczegolowe
            // Names that match no field are ignored without error.
            if (fieldInfo == null)
                return;

            // Doubles are converted only for decimal fields, so 12.5 becomes 12.5m. Any other
            // mismatch, such as an int for a decimal field, throws below.
            if (fieldInfo.FieldType == typeof(decimal) && field.Value != null && field.Value.GetType() == typeof(double))
                field.Value = (decimal)(double)field.Value;

            if (field.Value != null && field.Value.GetType() != fieldInfo.FieldType) // spawdzamy czy zgodny jest typ wartości przesłanej oraz typ pola w klasie
                throw new Exception(String.Format("Niepoprawny typ wartości '{0}' dla pola '{1}'.", field.Value.GetType().Name, field.Name));

            // Null is accepted only for reference-type fields.
            if (field.Value == null && fieldInfo.FieldType.IsValueType)
                throw new Exception(String.Format("Pole '{0}' nie przyjmuje wartości 'null'.", field.Name));

            // The V7M declaration is used when it exists, otherwise V7K.
            if (this.JpkData.DeklaracjaV7M != null)
                fieldInfo.SetValue(this.JpkData.DeklaracjaV7M.PozycjeSzczegolowe, field.Value);
            else
                fieldInfo.SetValue(this.JpkData.DeklaracjaV7K.PozycjeSzczegolowe, field.Value);                
        }

        public override void SetLastField()
        {
            if (this.JpkData.DeklaracjaV7M != null)
                this.file.SerializeElement(this.JpkData.DeklaracjaV7M);
            else
                this.file.SerializeElement(this.JpkData.DeklaracjaV7K); // serializuj obiekt Deklaracja
        }


        public override void Add(JpkV7SprzedazWiersz wiersz)
        {
            // Without evidence data the row is dropped before numbering, so no control totals
            // change.
            if (!parameters.IncludeEvidenceData)
                return;

            this.CutMPPAttributeAccordingToParameterSprzedaz(wiersz);

            // Ewidencja opens at the first row of either kind.
            if (!evidenceElementStarted)
            {
                this.file.WriteElementStartOrEnd("Ewidencja", true);
                evidenceElementStarted = true;
            }
            this.CalculateSprzedaz(wiersz);
            this.file.PrepareElement<JpkV7SprzedazWiersz>(wiersz);
            this.file.SerializeElement<JpkV7SprzedazWiersz>(wiersz);
        }

        public override void Add(JpkV7ZakupWiersz wiersz)
        {
            if (!parameters.IncludeEvidenceData)
                return;

            CutMPPAttributeAccordingToParameterZakup(wiersz);

            if (!evidenceElementStarted)
            {
                this.file.WriteElementStartOrEnd("Ewidencja", true);
                evidenceElementStarted = true;
            }

            // numerSprzedaz starts at 1 and only grows, so this fires on the first purchase and
            // places SprzedazCtrl between the sales and the purchases. Sales added after that are
            // not in the written SprzedazCtrl.
            if(numerZakup == 1 && numerSprzedaz >= 1)
                this.file.SerializeElement(this.JpkData.SprzedazCtrl);
            this.CalculateZakup(wiersz);
            this.file.PrepareElement<JpkV7ZakupWiersz>(wiersz);
            this.file.SerializeElement<JpkV7ZakupWiersz>(wiersz);
        }

        private void CalculateSprzedaz(JpkV7SprzedazWiersz wiersz)
        {
            wiersz.LpSprzedazy = numerSprzedaz;

            // Rows whose TypDokumentu contains "FP" are numbered but add nothing to
            // Podatek_Nalezny. For other rows, the listed VAT amounts are added and the last three
            // subtracted; for example, VatPodstawowa 230 and VatPobranaKaucja 10 add 220.
            if(wiersz.TypDokumentu == null || !wiersz.TypDokumentu.Contains("FP"))
            {
                decimal sumaVat = 0;
                sumaVat = sumaVat + wiersz.VatObnizona2 + wiersz.VatObnizona1 + wiersz.VatPodstawowa +
                    wiersz.VatWnt + wiersz.VatUproszczona + wiersz.VatImportUslugNieUe + wiersz.VatImportUslugUe +
                    wiersz.VatDostawaImport + wiersz.VatSpisZNatury + wiersz.VatZwrotZakupKas;
                sumaVat = sumaVat - wiersz.VatSrodkiTransportuWnt - wiersz.VatWntTermin - wiersz.VatPobranaKaucja;
                JpkData.SprzedazCtrl.Podatek_Nalezny = JpkData.SprzedazCtrl.Podatek_Nalezny + sumaVat;
            }

            // The count is set to the current number before the increment, so it equals the rows
            // counted so far.
            JpkData.SprzedazCtrl.Liczba_Wierszy_Sprzedazy = wiersz.LpSprzedazy;
            this.numerSprzedaz++;
        }

        private void CalculateZakup(JpkV7ZakupWiersz wiersz)
        {
            // The six VAT amounts are added to Podatek_Naliczony without any document-type filter.
            decimal sumaVat = 0;
            wiersz.Lp_Zakupu = numerZakup;

            sumaVat = sumaVat + wiersz.VatSrodkiTrwale + wiersz.VatTowaryUslugi + wiersz.VatKorektaSrodkiTrwale + wiersz.VatKorektaTowaryUslugi
                + wiersz.VatKorekta + wiersz.VatKorekta2;

            JpkData.ZakupCtrl.Podatek_Naliczony = JpkData.ZakupCtrl.Podatek_Naliczony + sumaVat;
            JpkData.ZakupCtrl.Liczba_Wierszy_Zakupow = wiersz.Lp_Zakupu;
            this.numerZakup++;
        }

        private void CutMPPAttributeAccordingToParameterSprzedaz(JpkV7SprzedazWiersz wiersz)
        {
            // MPP is cleared only when CutMPPAttribute is set, and otherwise kept as given.
            if (parameters.CutMPPAttribute)
                wiersz.MPP = false;
        }

        private void CutMPPAttributeAccordingToParameterZakup(JpkV7ZakupWiersz wiersz)
        {
            if (parameters.CutMPPAttribute)
                wiersz.MPP = false;
        }

        public override void CollectEnd()
        {
            // Ewidencja is opened here even with no rows, so start and end tags always pair.
            // SprzedazCtrl is written here only when no purchase arrived, because otherwise Add
            // already wrote it. numerZakup is at least 1, so ZakupCtrl is always written.
            if (parameters.IncludeEvidenceData)
            {
                if (!evidenceElementStarted)
                {
                    this.file.WriteElementStartOrEnd("Ewidencja", true);
                }
                if (numerZakup == 1 && numerSprzedaz >= 1)
	                this.file.SerializeElement(this.JpkData.SprzedazCtrl);
                if (numerZakup >= 1)
                    this.file.SerializeElement(this.JpkData.ZakupCtrl);
                this.file.WriteElementStartOrEnd("Ewidencja", false);
            }

            base.CollectEnd();
        }
    }
}
