using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Kontrahent
    /// </summary>
    [XmlRoot(ElementName = "Kontrahent")]
    public class TKontrahent
    {
        /// <summary>
        /// Kod kontrahenta
        /// </summary>
        [XmlElement(ElementName = "T_1")]
        public string KodKontrahenta { get; set; }
        /// <summary>
        /// Kod kraju nadania numeru identyfikacyjnego
        /// </summary>
        [XmlElement(ElementName = "T_2")]
        public string KodKraju { get; set; }
        /// <summary>
        /// Numer identyfikacyjny kontrahenta
        /// </summary>
        [XmlElement(ElementName = "T_3")]
        public string NrId { get; set; }
    }
}
