/*
 * XML-serializable entry for one document in an upload list, in the e-dokumenty.mf.gov.pl
 * namespace: its form code, file name, length, hash and file signature list.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class ArrayOfDocumentTypeDocument
    {
        public DocumentTypeFormCode FormCode { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The whole document's length is a long, while each FileSignatureType part uses an int
        /// length.
        /// </summary>
        public long ContentLength { get; set; }
        public DocumentTypeHashValue HashValue { get; set; }
        public DocumentTypeFileSignatureList FileSignatureList { get; set; }
    }
}
