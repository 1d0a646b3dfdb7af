/*
 * Maps one purchase row to a ZakupWiersz XML element in the same way as the sales row. Raw values
 * sit in [XmlIgnore] fields, and *_Value properties with empty setters turn them into "1", a date
 * string or null, where null drops the element. The static ExportV7DataContainer.formNumber is
 * read at serialization time for NrKSeF. The constructor reads it once to fix which flags
 * OznaczeniaProcedur maps, so it must be set before rows are created.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// Elements come out in Order 1 to 23. The empty setters exist because XmlSerializer writes
    /// only properties that have a setter.
    /// </summary>
    [XmlRoot(ElementName = "ZakupWiersz")]
    public class JpkV7ZakupWiersz : JpkLista
    {
        [XmlElement(ElementName = "LpZakupu", IsNullable = false, Order = 1)]
        public int Lp_Zakupu;
        [XmlElement(ElementName = "KodKrajuNadaniaTIN", Order = 2)]
        public string KodKrajuNadaniaTIN;
        [XmlElement(ElementName = "NrDostawcy", IsNullable = false, Order = 3)]
        public string NrDostawcy;
        [XmlElement(ElementName = "NazwaDostawcy", IsNullable = false, Order = 4)]
        public string NazwaDostawcy;
        [XmlElement(ElementName = "DowodZakupu", IsNullable = false, Order = 5)]
        public string DowodZakupu;
        [XmlElement(ElementName = "DataZakupu", IsNullable = false, Order = 6, DataType = "date")]
        public DateTime DataZakupu;
        /// <summary>
        /// Written only when the receipt day differs from the purchase day. An unset DataWplywu
        /// (MinValue), or 1900-01-01, still yields null through LocalConverter, so no element
        /// appears.
        /// </summary>
        [XmlElement(ElementName = "DataWplywu", IsNullable = false, Order = 7)]
        public string DataWplywu_Value
        {
            get { return DataZakupu.Date != DataWplywu.Date ? LocalConverter.GetDateStringOrNullIfNotSet(DataWplywu) : null; }
            set { }
        }
        /// <summary>
        /// Ignore DataWplywu
        /// </summary>
        [XmlIgnore]
        public DateTime DataWplywu;


        /// <summary>
        /// Ignore NrKSeF
        /// </summary>
        [XmlIgnore]
        public string NrKSeF;
        /// <summary>
        /// Written only when formNumber is above 2 and NrKSeF is neither null nor empty.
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
        /// Ignore Dokument Zakupu
        /// </summary>
        [XmlIgnore]
        protected string dokumentZakupu;
        /// <summary>
        /// Uses the same normalisation as TypDokumentu, over MK, VAT_RR and WEW: "WEW VAT_RR"
        /// becomes "VAT_RR,WEW". Input like "VAT_RRX" matches nothing, and it stores null just as
        /// blank input does. The field is protected, so only this setter normalises it.
        /// </summary>
        [XmlElement(ElementName = "DokumentZakupu", Order = 12)]
        public string DokumentZakupu
        {
            get { return dokumentZakupu; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    dokumentZakupu = null;
                    return;
                }
                StringBuilder sb = new StringBuilder();
                foreach (string type in arrDokumentZakupu)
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
                dokumentZakupu = sb.ToString();
                if (string.IsNullOrWhiteSpace(dokumentZakupu))
                {
                    dokumentZakupu = null;
                }
            }
        }
        [XmlIgnore]
        private string[] arrDokumentZakupu = new string[] { "MK", "VAT_RR", "WEW" };
        /// <summary>
        /// Ignore Opis oznaczeń procedur dla pozostałych przypadków
        /// </summary>
        [XmlIgnore]
        public string OznaczeniaProcedur
        {
            // Joins the set flags named in arrOznaczeniaProcedur with commas: with formNumber
            // above 2, OFF and IMP set give "OFF,IMP". When no listed flag is set, it returns ""
            // rather than null.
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
            // Matches each listed name as a whole word, so "IMPORT" does not set IMP. It leaves
            // flags outside the list untouched, such as MPP when formNumber is above 1. A name in
            // the list without a matching public field would make GetField return null and throw.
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
        /// Ignore OznaczeniaProcedur
        /// </summary>
        [XmlIgnore]
        readonly string[] arrOznaczeniaProcedur;
        /// <summary>
        /// Ignore MPP
        /// </summary>
        [XmlIgnore]
        public bool MPP;
        /// <summary>
        /// Written whenever MPP is true, although OznaczeniaProcedur maps MPP only when formNumber
        /// is 1 or lower.
        /// </summary>
        [XmlElement(ElementName = "MPP", Order = 13)]
        public string MPP_Value
        {
            get { return MPP ? "1" : null; }
            set { }
        }
        /// <summary>
        /// Ignore IMP
        /// </summary>
        [XmlIgnore]
        public bool IMP;
        /// <summary>
        /// IMP is the only flag that every constructor branch puts in arrOznaczeniaProcedur.
        /// </summary>
        [XmlElement(ElementName = "IMP", IsNullable = false, Order = 14)]
        public string IMP_Value
        {
            get { return IMP ? "1" : null; }
            set { }
        }
        /// <summary>
        /// The K_40 to K_47 amounts and ZakupVAT_Marza are plain decimal fields, serialized
        /// directly with no formNumber check.
        /// </summary>
        [XmlElement(ElementName = "K_40", IsNullable = false, Order = 15)]
        public decimal NettoSrodkiTrwale;
        [XmlElement(ElementName = "K_41", IsNullable = false, Order = 16)]
        public decimal VatSrodkiTrwale;
        [XmlElement(ElementName = "K_42", IsNullable = false, Order = 17)]
        public decimal NettoTowaryUslugi;
        [XmlElement(ElementName = "K_43", IsNullable = false, Order = 18)]
        public decimal VatTowaryUslugi;
        [XmlElement(ElementName = "K_44", Order = 19)]
        public decimal VatKorektaSrodkiTrwale;
        [XmlElement(ElementName = "K_45", Order = 20)]
        public decimal VatKorektaTowaryUslugi;
        [XmlElement(ElementName = "K_46", Order = 21)]
        public decimal VatKorekta;
        [XmlElement(ElementName = "K_47", Order = 22)]
        public decimal VatKorekta2;
        [XmlElement(ElementName = "ZakupVAT_Marza", Order = 23)]
        public decimal ZakupVAT_Marza;
        /// <summary>
        /// Fixes arrOznaczeniaProcedur from formNumber. Above 2, it maps OFF, BFK, DI and IMP.
        /// Above 1 up to 2, it maps only IMP. Otherwise it maps MPP and IMP.
        /// </summary>
        public JpkV7ZakupWiersz()
        {
            if (ExportV7DataContainer.formNumber > 2)
            {
                arrOznaczeniaProcedur = new string[] { "OFF", "BFK", "DI", "IMP" };
            }
            else
            {
                if (ExportV7DataContainer.formNumber > 1)
                {
                    arrOznaczeniaProcedur = new string[] { "IMP" };
                }
                else
                {
                    arrOznaczeniaProcedur = new string[] { "MPP", "IMP" };
                }
            }
        }

        [XmlIgnore]
        public readonly string typ;
    }
}
