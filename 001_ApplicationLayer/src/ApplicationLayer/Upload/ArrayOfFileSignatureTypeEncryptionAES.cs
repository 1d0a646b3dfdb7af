/*
 * AES encryption description: the IV child comes from the caller, and the attributes default to
 * size 256, block 16, mode CBC and padding PKCS#7.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class ArrayOfFileSignatureTypeEncryptionAES
    {
        public ArrayOfFileSignatureTypeEncryptionAESIV IV { get; set; }
        [XmlAttribute] public int size { get; set; } = 256;
        [XmlAttribute] public int block { get; set; } = 16;
        [XmlAttribute] public string mode { get; set; } = "CBC";
        [XmlAttribute] public string padding { get; set; } = "PKCS#7";
    }
}
