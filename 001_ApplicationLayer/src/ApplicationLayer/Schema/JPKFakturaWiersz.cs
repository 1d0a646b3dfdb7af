using PrilaDex.JPK.ApplicationLayer.Domain;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// Wiersze faktury: JPKFakturaWiersz
    /// </summary>
    [XmlRoot(ElementName = "FakturaWiersz")]
    public class JPKFakturaWiersz
    {
        // Numer faktury,Dokument
        [XmlElement(ElementName = "P_2B", Order = 1)]
        public string NrDokumentu;
        // Nazwa towaru. 1..512
        [XmlIgnore] public string NazwaTowaru;
        // Jednostka miary
        [XmlIgnore] public string Miara;
        // Ilość
        [XmlIgnore] public decimal Ilosc;

        // Cena jednostkowa netto. Bez rabatu. 2 miejsca dziesiętne.
        [XmlIgnore] public decimal NettoCena;

        // Cena jednostkowa brutto. Bez rabatu. 2 miejsca dziesiętne.
        [XmlIgnore] public decimal BruttoCena;

        // Rabat (netto i brutto). 2 miejsca dziesiętne.
        [XmlIgnore] public decimal Rabat;

        // Wartość sprzedaży netto po rabacie. 2 miejsca dziesiętne.
        [XmlIgnore] public decimal NettoWartosc;

        // Wartość sprzedaży brutto po rabacie. 2 miejsca dziesiętne.
        [XmlIgnore] public decimal BruttoWartosc;

        // Stawka podatku VAT na poz.faktury (string)
        [XmlIgnore] public string Stawka;

        // Stawka podatku VAT na poz.faktury (decimal)
        [XmlIgnore] public decimal StawkaPodatku;

        /// <summary>
        /// P_7 Nazwa towaru lub usługi.
        /// </summary>
        [XmlElement(ElementName = "P_7", IsNullable = false, Order = 2)]
        public string NazwaTowaru_Serializer
        {
            // The raw fields carry [XmlIgnore], so XmlSerializer writes these wrapper properties
            // instead. Their Order values, not declaration order, fix the element sequence from
            // P_2B through P_12_XII. Once Order is set on one member, every serialized member of
            // the class needs one, or building the serializer throws.
            get { return XmlValue.Get(NazwaTowaru); }
            // XmlSerializer writes only public properties that have both get and set. Without this
            // empty setter the element would disappear from the output, and values read back from
            // XML are discarded here.
            set { }
        }

        /// <summary>
        /// P_8A Jedn. miary (nazwa) 256
        /// </summary>
        [XmlElement(ElementName = "P_8A", IsNullable = false, Order = 3)]
        public string Miara_Serializer
        {
            get { return XmlValue.Get(Miara); }
            set { }
        }

        /// <summary>
        /// P_8B Ilość 128
        /// </summary>
        [XmlElement(ElementName = "P_8B", IsNullable = false, Order = 4)]
        public string Ilosc_Serializer
        {
            // Ilosc passes the flags (false, true), while the money fields below pass (false,
            // false). Quantity is therefore formatted differently from the two-decimal amounts, so
            // keep each field's flags matched to what it holds.
            get { return XmlValue.Get(Ilosc, false, true); }
            set { }
        }

        /// <summary>
        /// P_9A Cena jednostkowa netto. Bez rabatu. 2 miejsca dziesiętne.
        /// </summary>
        [XmlElement(ElementName = "P_9A", IsNullable = false, Order = 5)]
        public string NettoCena_Serializer
        {
            get { return XmlValue.Get(NettoCena, false, false); }
            set { }
        }

        /// <summary>
        /// P_9B Cena jednostkowa brutto. Bez rabatu. 2 miejsca dziesiętne.
        /// </summary>
        [XmlElement(ElementName = "P_9B", IsNullable = false, Order = 6)]
        public string BruttoCena_Serializer
        {
            get { return XmlValue.Get(BruttoCena, false, false); }
            set { }
        }

        /// <summary>
        /// P_10 Rabat (netto i brutto). 2 miejsca dziesiętne.
        /// </summary>
        [XmlElement(ElementName = "P_10", IsNullable = false, Order = 7)]
        public string Rabat_Serializer
        {
            get { return XmlValue.Get(Rabat, false, false); }
            set { }
        }

        /// <summary>
        /// P_11 Wartość sprzedaży netto po rabacie. 2 miejsca dziesiętne.
        /// </summary>
        [XmlElement(ElementName = "P_11", IsNullable = false, Order = 8)]
        public string NettoWartosc_Serializer
        {
            get { return XmlValue.Get(NettoWartosc, false, false); }
            set { }
        }

        /// <summary>
        /// P_11A Wartość sprzedaży brutto po rabacie. 2 miejsca dziesiętne.
        /// </summary>
        [XmlElement(ElementName = "P_11A", IsNullable = false, Order = 9)]
        public string BruttoWartosc_Serializer
        {
            get { return XmlValue.Get(BruttoWartosc, false, false); }
            set { }
        }

        /// <summary>
        /// P_12 Stawka podatku VAT.
        /// </summary>
        [XmlElement(ElementName = "P_12", IsNullable = false, Order = 10)]
        public string Stawka_Serializer
        {
            get { return XmlValue.Get(Stawka); }
            set { }
        }

        /// <summary>
        /// P_12_XII Stawka podatku VAT (liczbowo). Pomijana dla wartości ujemnych.
        /// </summary>
        [XmlElement(ElementName = "P_12_XII", IsNullable = false, Order = 11)]
        public string StawkaPodatku_Serializer
        {
            get 
            {
                // A negative rate marks a line that has no numeric VAT rate. Returning null with
                // IsNullable = false leaves P_12_XII out entirely: -1 omits the element, while 0
                // still writes it. P_12 comes from Stawka and is not affected by this check.
                if( StawkaPodatku < 0 ) return null;
                // Only here is the first flag true, unlike every price and value field in this
                // class.
                return XmlValue.Get(StawkaPodatku, true, false); 
            }
            set { }
        }
    }

    /// <summary>
    /// Kontrola wierszy faktur: JPKFakturaWierszCtrl
    /// </summary>
    [XmlRoot(ElementName = "FakturaWierszCtrl")]
    public class JPKFakturaWierszCtrl
    {
        // Liczba wierszy faktur (całkowita)
        [XmlElement]
        public int LiczbaWierszyFaktur;

        // Wartość wierszy faktur (całkowita). 2 miejsca dziesiętne.
        [XmlElement]
        public decimal WartoscWierszyFaktur = 0;
    }
}
