/*
 * Encryption wrapper whose single Item is written as an AES element when it holds an
 * ArrayOfFileSignatureTypeEncryptionAES.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class ArrayOfFileSignatureTypeEncryption
    {
        [XmlElement("AES", typeof(ArrayOfFileSignatureTypeEncryptionAES))]
        public object Item { get; set; }
    }
}
