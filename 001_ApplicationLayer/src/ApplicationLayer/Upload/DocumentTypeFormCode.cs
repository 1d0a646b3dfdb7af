/*
 * Form code element with Value as its text and systemCode and schemaVersion attributes; all three
 * are null until they are set.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class DocumentTypeFormCode
    {
        [XmlAttribute] public string systemCode { get; set; }
        [XmlAttribute] public string schemaVersion { get; set; }
        [XmlText] public string Value { get; set; }
    }
}
