using PrilaDex.JPK.ApplicationLayer.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// The root namespace is set separately from EtdNamespace. List items marked [XmlElement]
    /// repeat directly under JPK with no wrapping element.
    /// </summary>
    [EtdNamespace("http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/")]
    [XmlRoot(ElementName = "JPK", Namespace = "http://jpk.mf.gov.pl/wzor/2016/03/09/03092/")]
    public class JPK_WB : JpkXmlBaseData
    {
        /// <summary>
        /// Numer rachunku
        /// </summary>
        [XmlElement]
        public string NumerRachunku;

        /// <summary>
        /// Salda początkowe i końcowe
        /// </summary>
        [XmlElement]
        public JPKSalda Salda;

        /// <summary>
        /// Wiersze wyciagu
        /// </summary>
        [XmlElement]
        public List<JPKWyciagWiersz> WyciagWiersz;

        /// <summary>
        /// Kontrola wyciagu
        /// </summary>
        [XmlElement]
        public JPKWyciagCtrl WyciagCtrl;

        /// <summary>
        /// Assumes the base constructor has created Naglowek and KodFormularza; otherwise these
        /// assignments throw NullReferenceException.
        /// </summary>
        public JPK_WB()
        {
            Naglowek.KodFormularza.kodSystemowy = "JPK_WB (1)";
            Naglowek.KodFormularza.wersjaSchemy = "1-0";
            Naglowek.KodFormularza.Value = "JPK_WB";
            Salda = new JPKSalda();
            WyciagWiersz = new List<JPKWyciagWiersz>();
            WyciagCtrl = new JPKWyciagCtrl();
        }
    }

    /// <summary>
    /// Both balances are always written, as 0 when unset.
    /// </summary>
    [XmlRoot(ElementName = "Salda")]
    public class JPKSalda
    {
        /// <summary>
        /// Saldo początkowe
        /// </summary>
        [XmlElement]
        public decimal SaldoPoczatkowe;

        /// <summary>
        /// Saldo końcowe
        /// </summary>
        [XmlElement]
        public decimal SaldoKoncowe;
    }

    /// <summary>
    /// DataOperacji uses DataType "date", so only the date part is written and the time of day is
    /// dropped.
    /// </summary>
    [XmlRoot(ElementName = "WyciagWiersz")]
    public class JPKWyciagWiersz : JpkLista
    {
        /// <summary>
        /// Lp.
        /// </summary>
        [XmlElement]
        public int NumerWiersza;

        /// <summary>
        /// Data operacji
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime DataOperacji;

        /// <summary>
        /// Nazwa podmiotu
        /// </summary>
        [XmlElement]
        public string NazwaPodmiotu;

        /// <summary>
        /// Opis operacji, kontrahent + tytuł
        /// </summary>
        [XmlElement]
        public string OpisOperacji;

        /// <summary>
        /// Kwota operacji
        /// </summary>
        [XmlElement]
        public decimal KwotaOperacji;

        /// <summary>
        /// Saldo operacji
        /// </summary>
        [XmlElement]
        public decimal SaldoOperacji;
    }

    /// <summary>
    /// The count and both sums are assigned by the caller and are not derived from WyciagWiersz.
    /// </summary>
    [XmlRoot(ElementName = "WyciagCtrl")]
    public class JPKWyciagCtrl
    {
        /// <summary>
        /// Liczba wierszy
        /// </summary>
        [XmlElement]
        public int LiczbaWierszy;

        /// <summary>
        /// Suma obciążeń
        /// </summary>
        [XmlElement]
        public decimal SumaObciazen;

        /// <summary>
        /// Suma uznań
        /// </summary>
        [XmlElement]
        public decimal SumaUznan;
    }
}
