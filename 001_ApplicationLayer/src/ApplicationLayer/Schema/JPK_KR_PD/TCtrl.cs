/*
 * XML control totals. Element names C_1 to C_5 come from the attributes, not from property names.
 * Counts are unsigned, so they cannot be negative, and the debit and credit sums are kept in
 * separate decimals that are always written.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Sumy kontrolne dziennika i zapisów na kontach
    /// </summary>
    [XmlRoot(ElementName = "Ctrl")]
    public class TCtrl
    {
        [XmlElement(ElementName = "C_1")]
        public uint LiczbaPozycjiDziennika { get; set; }
        [XmlElement(ElementName = "C_2")]
        public decimal SumaKwotDziennika { get; set; }
        [XmlElement(ElementName = "C_3")]
        public uint LiczbaZapisow { get; set; }
        [XmlElement(ElementName = "C_4")]
        public decimal SumaKwotZapisowWinien { get; set; }
        [XmlElement(ElementName = "C_5")]
        public decimal SumaKwotZapisowMa { get; set; }
    }
}
