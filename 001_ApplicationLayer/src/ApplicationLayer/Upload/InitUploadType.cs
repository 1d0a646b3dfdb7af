/*
 * Root InitUpload request for e-dokumenty.mf.gov.pl, serialized by XmlSerializer under the
 * namespace set in XmlRoot and XmlType; it holds the document kind, the encryption key, the
 * document list and AuthData text.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    /// <summary>
    /// Metadane wysyłki JPK (InitUpload) bramki e-dokumenty.mf.gov.pl.
    /// </summary>
    [System.Serializable]
    [XmlType(Namespace = "http://e-dokumenty.mf.gov.pl")]
    [XmlRoot("InitUpload", Namespace = "http://e-dokumenty.mf.gov.pl", IsNullable = false)]
    public class InitUploadType
    {
        /// <summary>
        /// XmlSerializer writes this enum as its member name, JPK or JPKAH.
        /// </summary>
        public InitUploadTypeDocumentType DocumentType { get; set; }
        public InitUploadTypeEncryptionKey EncryptionKey { get; set; }
        public ArrayOfDocumentType DocumentList { get; set; }
        public string AuthData { get; set; }
    }
}
