/*
 * Upload document kind; each member name is the XML text written for it.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://e-dokumenty.mf.gov.pl")]
    public enum InitUploadTypeDocumentType
    {
        JPK,
        JPKAH,
    }
}
