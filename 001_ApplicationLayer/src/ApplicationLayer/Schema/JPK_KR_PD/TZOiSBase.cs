/*
 * Serializes one account summary as elements S_1 to S_12_3: account identity, opening balance, two
 * pairs of turnover, closing balance and three marker strings. The class is not sealed, and the
 * generic account-summary query requires its row type to derive from it, so variant rows extend it
 * and keep these elements.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Zestawienie obrotów i sald jednego konta
    /// </summary>
    public class TZOiSBase
    {
        /// <summary>
        /// String fields left null are omitted, so an unset S_12 marker does not appear in the
        /// output.
        /// </summary>
        [XmlElement(ElementName = "S_1")]
        public string KodKonta { get; set; }
        [XmlElement(ElementName = "S_2")]
        public string OpisKonta { get; set; }
        [XmlElement(ElementName = "S_3")]
        public string TypKonta { get; set; }
        /// <summary>
        /// The opening balance is split by side into two non-nullable decimals, so both are always
        /// written, with 0 for an empty side.
        /// </summary>
        [XmlElement(ElementName = "S_4")]
        public decimal BilansOtwarciaWinien { get; set; }
        [XmlElement(ElementName = "S_5")]
        public decimal BilansOtwarciaMa { get; set; }
        [XmlElement(ElementName = "S_6")]
        public decimal ObrotyWinien { get; set; }
        [XmlElement(ElementName = "S_7")]
        public decimal ObrotyMa { get; set; }
        /// <summary>
        /// S_8 and S_9 form a second Winien and Ma turnover pair next to S_6 and S_7; the class
        /// keeps them independent and computes neither from the other.
        /// </summary>
        [XmlElement(ElementName = "S_8")]
        public decimal ObrotyWinienNarast { get; set; }
        [XmlElement(ElementName = "S_9")]
        public decimal ObrotyMaNarast { get; set; }
        /// <summary>
        /// The closing balance is stored as given; nothing here derives it from the opening balance
        /// and turnover, so whoever fills the row sets it directly.
        /// </summary>
        [XmlElement(ElementName = "S_10")]
        public decimal SaldoWinien { get; set; }
        [XmlElement(ElementName = "S_11")]
        public decimal SaldoMa { get; set; }
        /// <summary>
        /// Znacznik pozycji sprawozdania finansowego
        /// </summary>
        [XmlElement(ElementName = "S_12_1")]
        public string ZnacznikSprawozdania { get; set; }
        /// <summary>
        /// Znacznik pozycji rachunku zysków i strat
        /// </summary>
        [XmlElement(ElementName = "S_12_2")]
        public string ZnacznikRZiS { get; set; }
        /// <summary>
        /// Znacznik podatku dochodowego
        /// </summary>
        [XmlElement(ElementName = "S_12_3")]
        public string ZnacznikPD { get; set; }
    }
}
