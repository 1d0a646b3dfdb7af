using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// The root element is JPK in the namespace given here. The EtdNamespace is set separately, and
    /// each must match the schema this class describes.
    /// </summary>
    [EtdNamespace("http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/")]
    [XmlRoot(ElementName = "JPK", Namespace ="http://jpk.mf.gov.pl/wzor/2016/10/26/10262/")]
    public class JPK_PKPIR : JpkXmlBaseData
    {
        /// <summary>
        /// Dodatkowe informacje
        /// </summary>
        [XmlElement]
        public JPKPKPIRInfo PKPIRInfo;

        /// <summary>
        /// Spis z natury
        /// </summary>
        [XmlElement]
        public List<JPKPKPIRSpis> PKPIRSpis;

        /// <summary>
        /// Wiersz ewidencji PKPiR
        /// </summary>
        [XmlElement]
        public List<JPKPKPIRWiersz> PKPIRWiersz;

        /// <summary>
        /// Kontrola ewidencji PKPiR
        /// </summary>
        [XmlElement]
        public JPKPKPIRCtrl PKPIRCtrl;

        /// <summary>
        /// Relies on the base constructor having created Naglowek and its KodFormularza; otherwise
        /// these assignments throw NullReferenceException. kodSystemowy "JPK_PKPIR (2)" pairs with
        /// WariantFormularza "2", so they change together.
        /// </summary>
        public JPK_PKPIR()
        {
            Naglowek.KodFormularza.kodSystemowy = "JPK_PKPIR (2)";
            Naglowek.KodFormularza.wersjaSchemy = "1-0";
            Naglowek.KodFormularza.Value = "JPK_PKPIR";
            Naglowek.WariantFormularza = "2";

            // With [XmlElement], each list item is written as a repeated PKPIRSpis or PKPIRWiersz
            // element directly under JPK, with no wrapping element. An empty list writes nothing.
            PKPIRInfo = new JPKPKPIRInfo();
            PKPIRSpis = new List<JPKPKPIRSpis>();
            PKPIRWiersz = new List<JPKPKPIRWiersz>();
            PKPIRCtrl = new JPKPKPIRCtrl();
        }
    }

    /// <summary>
    /// P_1 to P_4 are always written, as 0 when unset, since a decimal cannot be null.
    /// </summary>
    [XmlRoot(ElementName = "PKPIRInfo")]
    public class JPKPKPIRInfo
    {
        /// <summary>
        /// Wartość towarów w spisie inwentaryzacyjnym z natury na początek roku
        /// </summary>
        [XmlElement(ElementName = "P_1", Order = 1)]
        public decimal SpisZNaturyPoczatekRoku;

        /// <summary>
        /// Wartość towarów w spisie inwentaryzacyjnym z natury na koniec roku
        /// </summary>
        [XmlElement(ElementName = "P_2", Order = 2)]
        public decimal SpisZNaturyKoniecRoku;

        /// <summary>
        /// Koszty uzyskania przychodu
        /// </summary>
        [XmlElement(ElementName = "P_3", Order = 3)]
        public decimal KosztyUzyskania;

        /// <summary>
        /// Osiągnięty dochód
        /// </summary>
        [XmlElement(ElementName = "P_4", Order = 4)]
        public decimal OsiagnietyDochod;
    }

    /// <summary>
    /// Spis z natury
    /// </summary>
    [XmlRoot(ElementName = "PKPIRSpis")]
    public class JPKPKPIRSpis : JpkLista
    {
        /// <summary>
        /// DataSpisu
        /// </summary>
        [XmlElement(ElementName = "P_5A", DataType = "date", Order = 1)]
        public DateTime DataSpisu;

        /// <summary>
        /// WartoscSpisu
        /// </summary>
        [XmlElement(ElementName = "P_5B", Order = 2)]
        public decimal WartoscSpisu;
    }
    /// <summary>
    /// Columns K_1 to K_17 map to Order 1 to 18. K_16A and K_16B take 16 and 17, so K_17 is 18.
    /// Every written member needs an Order or serialization fails.
    /// </summary>
    [XmlRoot(ElementName = "PKPIRWiersz")]
    public class JPKPKPIRWiersz : JpkLista
    {
        /// <summary>
        /// Lp. – liczba porządkowa
        /// </summary>
        [XmlElement(ElementName = "K_1", Order = 1)]
        public int LpWiersza;

        /// <summary>
        /// DataZdarzenia – data zdarzenia gospodarczego
        /// </summary>
        [XmlElement(ElementName = "K_2", DataType = "date", Order = 2)]
        public DateTime DataZdarzenia;

        /// <summary>
        /// NrDowodu – numer dowodu księgowego
        /// </summary>
        [XmlElement(ElementName = "K_3", Order = 3)]
        public string NrDowodu;

        /// <summary>
        /// KontrahentFirma – nazwa (firma), a w wypadku osób fizycznych nazwisko i imiona kontrahenta
        /// </summary>
        [XmlElement(ElementName = "K_4", Order = 4)]
        public string KontrahentFirma;

        /// <summary>
        /// KontrahentAdres – adres kontrahenta
        /// </summary>
        [XmlElement(ElementName = "K_5", Order = 5)]
        public string KontrahentAdres;

        /// <summary>
        /// OpisZdarzenia – opis zdarzenia gospodarczego
        /// </summary>
        [XmlElement(ElementName = "K_6", Order = 6)]
        public string OpisZdarzenia;

        /// <summary>
        /// PrzychodTowaryUslugi – wartość sprzedanych towarów i usług
        /// </summary>
        [XmlElement(ElementName = "K_7", Order = 7)]
        public decimal PrzychodTowaryUslugi;

        /// <summary>
        /// PrzychodPozostale – pozostałe przychody
        /// </summary>
        [XmlElement(ElementName = "K_8", Order = 8)]
        public decimal PrzychodPozostale;

        /// <summary>
        /// PrzychodRazem – razem przychód
        /// </summary>
        [XmlElement(ElementName = "K_9", Order = 9)]
        public decimal PrzychodRazem;

        /// <summary>
        /// ZakupTowaryHandlowe – zakup towarów handlowych i materiałów
        /// </summary>
        [XmlElement(ElementName = "K_10", Order = 10)]
        public decimal ZakupTowaryHandlowe;

        /// <summary>
        /// KosztyUboczneZakupu – koszty uboczne zakupu
        /// </summary>
        [XmlElement(ElementName = "K_11", Order = 11)]
        public decimal KosztyUboczneZakupu;

        /// <summary>
        /// WydatkiWynagrodzenia – wynagrodzenia w gotówce i w naturze
        /// </summary>
        [XmlElement(ElementName = "K_12", Order = 12)]
        public decimal WydatkiWynagrodzenia;

        /// <summary>
        /// WydatkiPozostale – pozostałe wydatki
        /// </summary>
        [XmlElement(ElementName = "K_13", Order = 13)]
        public decimal WydatkiPozostale;

        /// <summary>
        /// WydatkiRazem – razem wydatki
        /// </summary>
        [XmlElement(ElementName = "K_14", Order = 14)]
        public decimal WydatkiRazem;

        /// <summary>
        /// WydatkiPoleWolne – pole wolne
        /// </summary>
        [XmlElement(ElementName = "K_15", Order = 15)]
        public decimal WydatkiPoleWolne;

        /// <summary>
        /// OpisKosztu – rodzaj kosztu
        /// </summary>
        [XmlElement(ElementName = "K_16A", IsNullable = false, Order = 16)]
        public string OpisKosztu_Serializer
        {
            // The empty setter keeps the property serializable. A null result leaves K_16A out
            // instead of writing nil.
            get { return XmlValue.Get(OpisKosztu); }
            set { }
        }
        /// <summary>
        /// This value reaches the XML only through OpisKosztu_Serializer, and values read from XML
        /// are not restored into it.
        /// </summary>
        [XmlIgnore]
        public string OpisKosztu;

        /// <summary>
        /// WartoscKosztu – wartość kosztu
        /// </summary>
        [XmlElement(ElementName = "K_16B", IsNullable = false, Order = 17)]
        public string WartoscKosztu_Serializer
        {
            // Called with (false, false), unlike the MM amounts, which pass (true, false). A null
            // result leaves K_16B out.
            get { return XmlValue.Get(WartoscKosztu, false, false); }
            set { }
        }
        [XmlIgnore]
        public decimal WartoscKosztu;

        /// <summary>
        /// Uwagi – uwagi
        /// </summary>
        [XmlElement(ElementName = "K_17", IsNullable = false, Order = 18)]
        public string Uwagi_Serializer
        {
            get { return XmlValue.Get(Uwagi); }
            set { }
        }
        [XmlIgnore]
        public string Uwagi;
    }
    /// <summary>
    /// Kontrola ewidencji PKPiR
    /// </summary>
    [XmlRoot(ElementName = "PKPIRCtrl")]
    public class JPKPKPIRCtrl
    {
        /// <summary>
        /// Liczba wierszy struktury
        /// </summary>
        [XmlElement]
        public int LiczbaWierszy;
        /// <summary>
        /// Suma przychodów
        /// </summary>
        [XmlElement]
        public decimal SumaPrzychodow;
    }
}
