/*
 * Serializable control element SprzedazCtrl: XmlSerializer writes the int as
 * LiczbaWierszySprzedazy and then the decimal as PodatekNalezny, in that fixed order.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    [XmlRoot(ElementName = "SprzedazCtrl")]
    public class JPKSprzedazCtrlV7
    {
        [XmlElement(ElementName = "LiczbaWierszySprzedazy", IsNullable = false, Order = 1)]
        public int Liczba_Wierszy_Sprzedazy;
        [XmlElement(ElementName = "PodatekNalezny", IsNullable = false, Order = 2)]
        public decimal Podatek_Nalezny;
    }
}
