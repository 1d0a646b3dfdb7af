/*
 * Document hash element whose attributes default to SHA-256 and Base64; they describe the text
 * placed in Value.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class DocumentTypeHashValue
    {
        [XmlAttribute] public string algorithm { get; set; } = "SHA-256";
        [XmlAttribute] public string encoding { get; set; } = "Base64";
        [XmlText] public string Value { get; set; }
    }
}
