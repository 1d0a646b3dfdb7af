/*
 * ZOiS section with eight list properties, ZOiS1 to ZOiS8. Lists left null write nothing, so
 * filling exactly one list yields a single variant in the output.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Sekcja ZOiS: konta w jednym z wariantów ZOiS1..ZOiS8 (właściwość nazwana jak ZOiSType)
    /// </summary>
    [XmlRoot(ElementName = "ZOiS")]
    public class TZOiS
    {
        /// <summary>
        /// Items are written as repeated elements with no wrapper. The first seven lists share
        /// TZOiSBase, while ZOiS8 uses TZOiS8.
        /// </summary>
        [XmlElement("ZOiS1")] public List<TZOiSBase> ZOiS1 { get; set; }
        [XmlElement("ZOiS2")] public List<TZOiSBase> ZOiS2 { get; set; }
        [XmlElement("ZOiS3")] public List<TZOiSBase> ZOiS3 { get; set; }
        [XmlElement("ZOiS4")] public List<TZOiSBase> ZOiS4 { get; set; }
        [XmlElement("ZOiS5")] public List<TZOiSBase> ZOiS5 { get; set; }
        [XmlElement("ZOiS6")] public List<TZOiSBase> ZOiS6 { get; set; }
        [XmlElement("ZOiS7")] public List<TZOiSBase> ZOiS7 { get; set; }
        [XmlElement("ZOiS8")] public List<TZOiS8> ZOiS8 { get; set; }
    }
}
