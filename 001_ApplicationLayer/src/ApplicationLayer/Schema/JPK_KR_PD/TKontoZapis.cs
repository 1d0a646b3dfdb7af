/*
 * One account posting under a journal entry. Elements Z_4 to Z_6 describe the Winien side and Z_7
 * to Z_9 the Ma side.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Zapis na koncie: kwota po stronie Winien albo Ma
    /// </summary>
    public class TKontoZapis
    {
        [XmlElement(ElementName = "Z_1")]
        public string LpZapisu { get; set; }
        [XmlElement(ElementName = "Z_2")]
        public string OpisZapisu { get; set; }
        [XmlElement(ElementName = "Z_3")]
        public string KodKonta { get; set; }
        /// <summary>
        /// Nullable amounts let the unused side disappear, because XmlSerializer omits a null
        /// decimal? element. For example, a Winien posting of 100 sets Kwota_Wn and leaves the Ma
        /// amounts null.
        /// </summary>
        [XmlElement(ElementName = "Z_4")]
        public decimal? Kwota_Wn { get; set; }
        [XmlElement(ElementName = "Z_5")]
        public decimal? KwotaWaluta_Wn { get; set; }
        [XmlElement(ElementName = "Z_6")]
        public string KodWaluty_Wn { get; set; }
        [XmlElement(ElementName = "Z_7")]
        public decimal? Kwota_Ma { get; set; }
        [XmlElement(ElementName = "Z_8")]
        public decimal? KwotaWaluta_Ma { get; set; }
        [XmlElement(ElementName = "Z_9")]
        public string KodWaluty_Ma { get; set; }
    }
}
