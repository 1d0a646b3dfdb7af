using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Dane podatnika
    /// </summary>
    [XmlRoot(ElementName = "Podmiot1")]
    public class TPodmiot1
    {
        /// <summary>
        /// NIP i pełna nazwa (elementy w przestrzeni etd)
        /// </summary>
        public TIdentyfikatorOsobyNiefizycznej IdentyfikatorPodmiotu { get; set; }

        public TAdres Adres { get; set; }

        /// <summary>
        /// 1 - podatnik opodatkowany ryczałtem od dochodów spółek (estoński CIT)
        /// </summary>
        public byte? Znacznik_EST { get; set; }

        /// <summary>
        /// 1 - księgi prowadzone według MSSF
        /// </summary>
        public byte? Znacznik_MSSF { get; set; }
    }
}
