/*
 * Serializable control element ZakupCtrl: XmlSerializer writes the int as LiczbaWierszyZakupow and
 * then the decimal as PodatekNaliczony, in that fixed order.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    [XmlRoot(ElementName = "ZakupCtrl")]
    public class JPKZakupCtrlV7
    {
        [XmlElement(ElementName = "LiczbaWierszyZakupow", IsNullable = false, Order = 1)]
        public int Liczba_Wierszy_Zakupow;
        [XmlElement(ElementName = "PodatekNaliczony", IsNullable = false, Order = 2)]
        public decimal Podatek_Naliczony;
    }
}
