/*
 * Serializes one journal entry as a Dziennik element: scalar fields D_1 to D_12, followed by its
 * account postings as repeated KontoZapis elements. XML names come from the attributes, so
 * properties can be renamed but the ElementName strings must stay the same.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Pozycja dziennika wraz z zapisami na kontach
    /// </summary>
    [XmlRoot(ElementName = "Dziennik")]
    public class TDziennik
    {
        /// <summary>
        /// String fields left null are left out of the output by XmlSerializer.
        /// </summary>
        [XmlElement(ElementName = "D_1")]
        public string NrZapisuDziennika { get; set; }
        [XmlElement(ElementName = "D_2")]
        public string NrDziennikaCzastkowego { get; set; }
        [XmlElement(ElementName = "D_3")]
        public string NrDowoduKsiegowego { get; set; }
        [XmlElement(ElementName = "D_4")]
        public string RodzajDowodu { get; set; }
        /// <summary>
        /// Kod kontrahenta (T_1 w sekcji Kontrahent)
        /// </summary>
        [XmlElement(ElementName = "D_5")]
        public string KodKontrahenta { get; set; }
        /// <summary>
        /// DataType date writes only the date part. These non-nullable dates are always written,
        /// even when left at default(DateTime).
        /// </summary>
        [XmlElement(ElementName = "D_6", DataType = "date")]
        public DateTime DataOperacji { get; set; }
        [XmlElement(ElementName = "D_7", DataType = "date")]
        public DateTime DataDowodu { get; set; }
        [XmlElement(ElementName = "D_8", DataType = "date")]
        public DateTime DataKsiegowania { get; set; }
        [XmlElement(ElementName = "D_9")]
        public string KodOperatora { get; set; }
        [XmlElement(ElementName = "D_10")]
        public string OpisOperacji { get; set; }
        /// <summary>
        /// Non-nullable, so it is always written, even when zero.
        /// </summary>
        [XmlElement(ElementName = "D_11")]
        public decimal KwotaOperacji { get; set; }
        [XmlElement(ElementName = "D_12")]
        public string NumerKSeF { get; set; }

        /// <summary>
        /// Initialized empty so postings can be added without a null check. Each item is written
        /// inline with no wrapper element, and an empty list writes nothing.
        /// </summary>
        [XmlElement(ElementName = "KontoZapis")]
        public List<TKontoZapis> KontoZapis { get; set; } = new List<TKontoZapis>();
    }
}
