/*
 * Initialization vector element whose text goes in Value; its attributes default to 16 bytes and
 * Base64 and are not computed from Value.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class ArrayOfFileSignatureTypeEncryptionAESIV
    {
        [XmlAttribute] public int bytes { get; set; } = 16;
        [XmlAttribute] public string encoding { get; set; } = "Base64";
        [XmlText] public string Value { get; set; }
    }
}
