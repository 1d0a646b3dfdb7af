/*
 * SplitZip packaging element with no content; its type and mode attributes default to "split" and
 * "zip".
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class ArrayOfFileSignatureTypePackagingSplitZip
    {
        [XmlAttribute] public string type { get; set; } = "split";
        [XmlAttribute] public string mode { get; set; } = "zip";
    }
}
