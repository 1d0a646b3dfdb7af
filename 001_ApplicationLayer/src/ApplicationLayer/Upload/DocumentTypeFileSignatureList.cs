/*
 * File signature list for one document: the packaging and encryption descriptions, one
 * FileSignature element per array item, and a filesNumber attribute.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class DocumentTypeFileSignatureList
    {
        public ArrayOfFileSignatureTypePackaging Packaging { get; set; }
        public ArrayOfFileSignatureTypeEncryption Encryption { get; set; }
        [XmlElement("FileSignature")] public FileSignatureType[] FileSignature { get; set; }
        /// <summary>
        /// Nothing here ties filesNumber to FileSignature.Length, so callers set both.
        /// </summary>
        [XmlAttribute] public int filesNumber { get; set; }
    }
}
