/*
 * Maps one sales row to a SprzedazWiersz XML element for XmlSerializer. Raw data sits in
 * [XmlIgnore] fields such as bools, DateTimes and strings. Each written element comes from a
 * *_Value property that turns its field into "1", a date string or null, and a null return drops
 * the element, so false flags and unset dates never appear. Several properties read the static
 * ExportV7DataContainer.formNumber at serialization time. The constructor reads it once to fix
 * which markers OznaczeniaProcedur handles, so formNumber must be set before rows are created. The
 * comma-separated GTU and OznaczeniaProcedur strings reach the boolean fields by reflection on
 * field names.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// Order values fix the element sequence from 1 to 72. XmlSerializer writes only properties
    /// that have both a getter and a setter, which is why every *_Value property carries an empty
    /// setter that discards anything read back.
    /// </summary>
    [XmlRoot(ElementName = "SprzedazWiersz")]
    public class JpkV7SprzedazWiersz : JpkLista
    {
        [XmlElement(ElementName = "LpSprzedazy", IsNullable = false, Order = 1)]
        public int LpSprzedazy;
        [XmlElement(ElementName = "KodKrajuNadaniaTIN", Order = 2)]
        public string KodKrajuNadaniaTIN;
        [XmlElement(ElementName = "NrKontrahenta", IsNullable = false, Order = 3)]
        public string NrKontrahenta;
        [XmlElement(ElementName = "NazwaKontrahenta", IsNullable = false, Order = 4)]
        public string NazwaKontrahenta;
        [XmlElement(ElementName = "DowodSprzedazy", IsNullable = false, Order = 5)]
        public string DowodSprzedazy;
        [XmlElement(ElementName = "DataWystawienia", IsNullable = false, Order = 6, DataType = "date")]
        public DateTime DataWystawienia;
        /// <summary>
        /// Written only when the sale date falls on a different day than the issue date, compared
        /// through .Date so times are ignored. Even then LocalConverter returns null for MinValue,
        /// MaxValue or 1900-01-01, so an unset DataSprzedazy (default MinValue) never yields an
        /// element.
        /// </summary>
        [XmlElement(ElementName = "DataSprzedazy", IsNullable = false, Order = 7)]
        public string DataSprzedazy_Value
        {
            get { return DataWystawienia.Date != DataSprzedazy.Date ? LocalConverter.GetDateStringOrNullIfNotSet(DataSprzedazy) : null; }
            set { }
        }
        /// <summary>
        /// Ignore Date of sales
        /// </summary>
        [XmlIgnore]
        public DateTime DataSprzedazy;

        /// <summary>
        /// Ignore NrKSeF
        /// </summary>
        [XmlIgnore]
        public string NrKSeF;
        /// <summary>
        /// Written only when formNumber is greater than 2 and NrKSeF has text; for lower forms, or
        /// for a null or empty number, the element is left out.
        /// </summary>
        [XmlElement(ElementName = "NrKSeF", Order = 8)]
        public string NrKSeF_Value
        {
            get
            {
                if (ExportV7DataContainer.formNumber <= 2 || string.IsNullOrEmpty(NrKSeF))
                    return null;
                return NrKSeF;
            }
            set { }
        }
        /// <summary>
        /// Ignore Opis oznaczeń procedur dla pozostałych przypadków
        /// </summary>
        [XmlIgnore]
        public bool OFF;

        /// <summary>
        /// Every marker below follows this pattern: true becomes "1", and false becomes null, so no
        /// element is written. OFF, BFK and DI are written whenever they are true, whatever
        /// formNumber is, although OznaczeniaProcedur sets or reports them only when formNumber is
        /// above 2.
        /// </summary>
        [XmlElement(ElementName = "OFF", Order = 9)]
        public string OFF_Value
        {
            get { return OFF ? "1" : null; }
            set { }
        }
        /// <summary>
        /// Ignore Branżowa Funkcja Kasowa
        /// </summary>
        [XmlIgnore]
        public bool BFK;
        [XmlElement(ElementName = "BFK", Order = 10)]
        public string BFK_Value
        {
            get { return BFK ? "1" : null; }
            set { }
        }
        /// <summary>
        /// Ignore dostawa towarów otrzymana przez platformę
        /// </summary>
        [XmlIgnore]
        public bool DI;
        [XmlElement(ElementName = "DI", Order = 11)]
        public string DI_Value
        {
            get { return DI ? "1" : null; }
            set { }
        }
        /// <summary>
        /// Ignore Typ Dokumentu
        /// </summary>
        [XmlIgnore]
        private string typDokumentu;
        /// <summary>
        /// The setter reduces free text to known codes. It keeps each arrTypDokumentu entry found
        /// as a case-sensitive whole word, in array order, joined by commas: "FP, RO" becomes
        /// "RO,FP". "WEWN" keeps nothing because \b needs a boundary after WEW. Blank or unmatched
        /// input stores null, so the element is omitted.
        /// </summary>
        [XmlElement(ElementName = "TypDokumentu", Order = 12)]
        public string TypDokumentu
        {
            get { return typDokumentu; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    typDokumentu = null;
                    return;
                }
                StringBuilder sb = new StringBuilder();
                foreach (string type in arrTypDokumentu)
                {
                    Regex re = new Regex(String.Format(@"\b{0}\b", type));
                    if (re.IsMatch(value))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(",");
                        }
                        sb.Append(type);
                    }
                }
                typDokumentu = sb.ToString();
                if (string.IsNullOrWhiteSpace(typDokumentu))
                {
                    typDokumentu = null;
                }
            }
        }
        /// <summary>
        /// The order of this array decides the order in which the codes appear in TypDokumentu.
        /// </summary>
        [XmlIgnore]
        readonly string[] arrTypDokumentu = { "RO", "WEW", "FP" };

        /// <summary>
        /// Ignore GTU
        /// </summary>
        [XmlIgnore]
        readonly string[] arrGTU = { "GTU_01", "GTU_02", "GTU_03", "GTU_04", "GTU_05", "GTU_06", "GTU_07", "GTU_08", "GTU_09", "GTU_10", "GTU_11", "GTU_12", "GTU_13" };
        /// <summary>
        /// The getter joins the names of the set GTU_xx fields in arrGTU order: GTU_03 and GTU_12
        /// give "GTU_03,GTU_12", and no flags give "". The setter rewrites all thirteen flags, each
        /// true only if the input holds its name as a case-sensitive substring, so null clears them
        /// all. Fields are looked up by reflection, so each arrGTU entry must name an existing
        /// public bool field, or GetField returns null and the call throws.
        /// </summary>
        [XmlIgnore]
        public string GTU
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string gtu in arrGTU)
                {
                    if ((bool)this.GetType().GetField(gtu).GetValue(this))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(",");
                        }
                        sb.Append(gtu);
                    }
                }
                return sb.ToString();
            }
            set
            {
                foreach (string gtu in arrGTU)
                {
                    this.GetType().GetField(gtu).SetValue(this, value != null && value.Contains(gtu));
                }
            }
        }
        /// <summary>
        /// Each of these flags is written as its own GTU_xx element by the matching _Value
        /// property, at Orders 13 to 25.
        /// </summary>
        [XmlIgnore] public bool GTU_01;
        [XmlIgnore] public bool GTU_02;
        [XmlIgnore] public bool GTU_03;
        [XmlIgnore] public bool GTU_04;
        [XmlIgnore] public bool GTU_05;
        [XmlIgnore] public bool GTU_06;
        [XmlIgnore] public bool GTU_07;
        [XmlIgnore] public bool GTU_08;
        [XmlIgnore] public bool GTU_09;
        [XmlIgnore] public bool GTU_10;
        [XmlIgnore] public bool GTU_11;
        [XmlIgnore] public bool GTU_12;
        [XmlIgnore] public bool GTU_13;

        [XmlElement(ElementName = "GTU_01", Order = 13)]
        public string GTU_01_Value
        {
            get { return GTU_01 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_02", Order = 14)]
        public string GTU_02_Value
        {
            get { return GTU_02 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_03", Order = 15)]
        public string GTU_03_Value
        {
            get { return GTU_03 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_04", Order = 16)]
        public string GTU_04_Value
        {
            get { return GTU_04 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_05", Order = 17)]
        public string GTU_05_Value
        {
            get { return GTU_05 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_06", Order = 18)]
        public string GTU_06_Value
        {
            get { return GTU_06 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_07", Order = 19)]
        public string GTU_07_Value
        {
            get { return GTU_07 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_08", Order = 20)]
        public string GTU_08_Value
        {
            get { return GTU_08 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_09", Order = 21)]
        public string GTU_09_Value
        {
            get { return GTU_09 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_10", Order = 22)]
        public string GTU_10_Value
        {
            get { return GTU_10 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_11", Order = 23)]
        public string GTU_11_Value
        {
            get { return GTU_11 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_12", Order = 24)]
        public string GTU_12_Value
        {
            get { return GTU_12 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "GTU_13", Order = 25)]
        public string GTU_13_Value
        {
            get { return GTU_13 ? "1" : null; }
            set { }
        }
        /// <summary>
        /// Works like GTU, but over arrOznaczeniaProcedur, which the constructor chooses. The
        /// setter matches whole words, so "B_SPV_DOSTAWA" sets B_SPV_DOSTAWA but not B_SPV: the
        /// underscore after B_SPV is a word character and leaves no boundary. Flags outside the
        /// current list, such as SW, EE and MPP when formNumber is 2, are neither cleared by the
        /// setter nor reported by the getter.
        /// </summary>
        [XmlIgnore]
        public string OznaczeniaProcedur
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string oper in arrOznaczeniaProcedur)
                {
                    if ((bool)this.GetType().GetField(oper).GetValue(this))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(",");
                        }
                        sb.Append(oper);
                    }
                }
                return sb.ToString();
            }
            set
            {
                foreach (string oper in arrOznaczeniaProcedur)
                {
                    Regex re = new Regex(String.Format(@"\b{0}\b", oper));
                    this.GetType().GetField(oper).SetValue(this, value != null && re.IsMatch(value));
                }
            }
        }
        /// <summary>
        /// Each flag is written by its own _Value property whenever it is true, whether or not the
        /// current arrOznaczeniaProcedur includes it.
        /// </summary>
        [XmlIgnore] public bool SW;
        [XmlIgnore] public bool EE;
        [XmlIgnore] public bool WSTO_EE;
        [XmlIgnore] public bool IED;
        [XmlIgnore] public bool TP;
        [XmlIgnore] public bool TT_WNT;
        [XmlIgnore] public bool TT_D;
        [XmlIgnore] public bool MR_T;
        [XmlIgnore] public bool MR_UZ;
        [XmlIgnore] public bool I_42;
        [XmlIgnore] public bool I_63;
        [XmlIgnore] public bool B_SPV;
        [XmlIgnore] public bool B_SPV_DOSTAWA;
        [XmlIgnore] public bool B_MPV_PROWIZJA;
        [XmlIgnore] public bool MPP;
        /// <summary>
        /// Assigned only in the constructor and readonly, so a later change to formNumber does not
        /// change which flags an existing row maps.
        /// </summary>
        [XmlIgnore]
        readonly string[] arrOznaczeniaProcedur;

        [XmlElement(ElementName = "SW", Order = 26)]
        public string SW_Value
        {
            get { return SW ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "EE", Order = 27)]
        public string EE_Value
        {
            get { return EE ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "WSTO_EE", Order = 28)]
        public string WSTO_EE_Value
        {
            get { return WSTO_EE ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "IED", Order = 29)]
        public string IED_Value
        {
            get { return IED ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "TP", Order = 30)]
        public string TP_Value
        {
            get { return TP ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "TT_WNT", Order = 31)]
        public string TT_WNT_Value
        {
            get { return TT_WNT ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "TT_D", Order = 32)]
        public string TT_D_Value
        {
            get { return TT_D ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "MR_T", Order = 33)]
        public string MR_T_Value
        {
            get { return MR_T ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "MR_UZ", Order = 34)]
        public string MR_UZ_Value
        {
            get { return MR_UZ ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "I_42", Order = 35)]
        public string I_42_Value
        {
            get { return I_42 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "I_63", Order = 36)]
        public string I_63_Value
        {
            get { return I_63 ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "B_SPV", Order = 37)]
        public string B_SPV_Value
        {
            get { return B_SPV ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "B_SPV_DOSTAWA", Order = 38)]
        public string B_SPV_DOSTAWA_Value
        {
            get { return B_SPV_DOSTAWA ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "B_MPV_PROWIZJA", Order = 39)]
        public string B_MPV_PROWIZJA_Value
        {
            get { return B_MPV_PROWIZJA ? "1" : null; }
            set { }
        }
        [XmlElement(ElementName = "MPP", Order = 40)]
        public string MPP_Value
        {
            get { return MPP ? "1" : null; }
            set { }
        }

        /// <summary>
        /// Besides its own element, this flag gates the TerminPlatnosci and DataZaplaty elements
        /// below.
        /// </summary>
        [XmlElement(ElementName = "KorektaPodstawyOpodt", Order = 41)]
        public string KorektaPodstawyOpodt_Value
        {
            get { return KorektaPodstawyOpodt ? "1" : null; }
            set { }
        }
        [XmlIgnore]
        public bool KorektaPodstawyOpodt;

        /// <summary>
        /// Written only for a row with KorektaPodstawyOpodt set and formNumber above 1, and only
        /// when XmlValue.Get(DataZaplaty) gives null. When a payment date comes back, this element
        /// is left out in favour of DataZaplaty.
        /// </summary>
        [XmlElement(ElementName = "TerminPlatnosci", IsNullable = false, Order = 42)]
        public string TerminPlatnosci_Value
        {
            get { return KorektaPodstawyOpodt && ExportV7DataContainer.formNumber > 1 && XmlValue.Get(DataZaplaty) == null ? XmlValue.Get(TerminPlatnosci) : null; }
            set { }
        }
        /// <summary>
        /// Ignore TerminPlatnosci
        /// </summary>
        [XmlIgnore]
        public DateTime TerminPlatnosci;

        /// <summary>
        /// Uses the same KorektaPodstawyOpodt and formNumber gate as TerminPlatnosci; the element
        /// text is whatever XmlValue.Get returns for DataZaplaty.
        /// </summary>
        [XmlElement(ElementName = "DataZaplaty", IsNullable = false, Order = 43)]
        public string DataZaplaty_Value
        {
            get { return KorektaPodstawyOpodt && ExportV7DataContainer.formNumber > 1 ? XmlValue.Get(DataZaplaty) : null; }
            set { }
        }
        /// <summary>
        /// Ignore DataZaplaty
        /// </summary>
        [XmlIgnore]
        public DateTime DataZaplaty;
        /// <summary>
        /// The K_10 to K_36 amounts and SprzedazVAT_Marza are plain decimal fields, serialized
        /// directly with no formNumber check.
        /// </summary>
        [XmlElement(ElementName = "K_10", Order = 44)]
        public decimal NettoZwolniona;
        [XmlElement(ElementName = "K_11", Order = 45)]
        public decimal NettoPoza;
        [XmlElement(ElementName = "K_12", Order = 46)]
        public decimal NettoUslugiUe;
        [XmlElement(ElementName = "K_13", Order = 47)]
        public decimal NettoZero;
        [XmlElement(ElementName = "K_14", Order = 48)]
        public decimal NettoZwrotPodrozy;
        [XmlElement(ElementName = "K_15", IsNullable = false, Order = 49)]
        public decimal NettoObnizona2;
        [XmlElement(ElementName = "K_16", IsNullable = false, Order = 50)]
        public decimal VatObnizona2;
        [XmlElement(ElementName = "K_17", IsNullable = false, Order = 51)]
        public decimal NettoObnizona1;
        [XmlElement(ElementName = "K_18", IsNullable = false, Order = 52)]
        public decimal VatObnizona1;
        [XmlElement(ElementName = "K_19", IsNullable = false, Order = 53)]
        public decimal NettoPodstawowa;
        [XmlElement(ElementName = "K_20", IsNullable = false, Order = 54)]
        public decimal VatPodstawowa;
        [XmlElement(ElementName = "K_21", Order = 55)]
        public decimal NettoWdt;
        [XmlElement(ElementName = "K_22", Order = 56)]
        public decimal NettoEksport;
        [XmlElement(ElementName = "K_23", IsNullable = false, Order = 57)]
        public decimal NettoWnt;
        [XmlElement(ElementName = "K_24", IsNullable = false, Order = 58)]
        public decimal VatWnt;
        [XmlElement(ElementName = "K_25", IsNullable = false, Order = 59)]
        public decimal NettoUproszczona;
        [XmlElement(ElementName = "K_26", IsNullable = false, Order = 60)]
        public decimal VatUproszczona;
        [XmlElement(ElementName = "K_27", IsNullable = false, Order = 61)]
        public decimal NettoImportUslugNieUe;
        [XmlElement(ElementName = "K_28", IsNullable = false, Order = 62)]
        public decimal VatImportUslugNieUe;
        [XmlElement(ElementName = "K_29", IsNullable = false, Order = 63)]
        public decimal NettoImportUslugUe;
        [XmlElement(ElementName = "K_30", IsNullable = false, Order = 64)]
        public decimal VatImportUslugUe;
        [XmlElement(ElementName = "K_31", IsNullable = false, Order = 65)]
        public decimal NettoDostawaImport;
        [XmlElement(ElementName = "K_32", IsNullable = false, Order = 66)]
        public decimal VatDostawaImport;
        [XmlElement(ElementName = "K_33", Order = 67)]
        public decimal VatSpisZNatury;
        [XmlElement(ElementName = "K_34", Order = 68)]
        public decimal VatZwrotZakupKas;
        [XmlElement(ElementName = "K_35", Order = 69)]
        public decimal VatSrodkiTransportuWnt;
        [XmlElement(ElementName = "K_36", Order = 70)]
        public decimal VatWntTermin;
        /// <summary>
        /// Ignore Suma podatku należnego od kaucji pobranych w walucie krajowej i zagranicznej
        /// </summary>
        [XmlIgnore]
        public decimal VatPobranaKaucja;
        /// <summary>
        /// Left out when formNumber is 2 or lower. Above that it is always written, zero included,
        /// as XmlConvert.ToString of VatPobranaKaucja, which gives culture-invariant text such as
        /// "12.5" for 12.5m.
        /// </summary>
        [XmlElement(ElementName = "K_360", Order = 71)]
        public string K_360_Value
        {
            get
            {
                return ExportV7DataContainer.formNumber <= 2 ? null : XmlConvert.ToString(this.VatPobranaKaucja);
            }
            set { }
        }
        [XmlElement(ElementName = "SprzedazVAT_Marza", Order = 72)]
        public decimal SprzedazVAT_Marza;

        /// <summary>
        /// Chooses the marker list from formNumber. Above 2, the list adds OFF, BFK and DI and
        /// drops SW, EE and MPP. Above 1 up to 2, it has WSTO_EE and IED without SW, EE or MPP. At
        /// 1 or lower, it keeps SW, EE and MPP and lacks WSTO_EE and IED. Rows built before
        /// formNumber is set keep the list chosen at that moment.
        /// </summary>
        public JpkV7SprzedazWiersz()
        {
            if (ExportV7DataContainer.formNumber > 2)
            {
                arrOznaczeniaProcedur = new string[] { "OFF", "BFK", "DI", "WSTO_EE", "IED", "TP", "TT_WNT", "TT_D", "MR_T", "MR_UZ", "I_42", "I_63", "B_SPV", "B_SPV_DOSTAWA", "B_MPV_PROWIZJA" };
            }
            else
            {
                if (ExportV7DataContainer.formNumber > 1)
                {
                    arrOznaczeniaProcedur = new string[] { "WSTO_EE", "IED", "TP", "TT_WNT", "TT_D", "MR_T", "MR_UZ", "I_42", "I_63", "B_SPV", "B_SPV_DOSTAWA", "B_MPV_PROWIZJA" };
                }
                else
                {
                    arrOznaczeniaProcedur = new string[] { "SW", "EE", "TP", "TT_WNT", "TT_D", "MR_T", "MR_UZ", "I_42", "I_63", "B_SPV", "B_SPV_DOSTAWA", "B_MPV_PROWIZJA", "MPP" };
                }
            }
        }

        [XmlIgnore]
        public readonly string typ;
    }
}
