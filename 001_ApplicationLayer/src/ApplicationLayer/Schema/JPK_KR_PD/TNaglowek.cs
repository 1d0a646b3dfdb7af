using System;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Nagłówek JPK_KR_PD
    /// </summary>
    [XmlRoot(ElementName = "Naglowek")]
    public class TNaglowek
    {
        public TKodFormularza KodFormularza { get; set; } = new TKodFormularza();

        public sbyte WariantFormularza { get; set; } = 1;

        /// <summary>
        /// 1 - złożenie, 2 - korekta
        /// </summary>
        public sbyte CelZlozenia { get; set; }

        public DateTime DataWytworzeniaJPK { get; set; } = DateTime.Now;

        [XmlElement(DataType = "date")]
        public DateTime DataOd { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime DataDo { get; set; }

        /// <summary>
        /// Początek roku obrotowego
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime RokDataOd { get; set; }

        /// <summary>
        /// Koniec roku obrotowego
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime RokDataDo { get; set; }

        /// <summary>
        /// Początek roku podatkowego, gdy różni się od roku obrotowego
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime? RokPdDataOd { get; set; }

        /// <summary>
        /// Koniec roku podatkowego, gdy różni się od roku obrotowego
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime? RokPdDataDo { get; set; }

        public string DomyslnyKodWaluty { get; set; } = "PLN";

        public string KodUrzedu { get; set; }
    }
}
