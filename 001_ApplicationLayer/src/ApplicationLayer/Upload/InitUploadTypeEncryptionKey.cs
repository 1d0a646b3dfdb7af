/*
 * Encryption key element whose attributes default to RSA, ECB mode, PKCS#1 padding and Base64
 * encoding; Value holds the key text and is null until set.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class InitUploadTypeEncryptionKey
    {
        [XmlAttribute] public string algorithm { get; set; } = "RSA";
        [XmlAttribute] public string mode { get; set; } = "ECB";
        [XmlAttribute] public string padding { get; set; } = "PKCS#1";
        [XmlAttribute] public string encoding { get; set; } = "Base64";
        [XmlText] public string Value { get; set; }
    }
}
