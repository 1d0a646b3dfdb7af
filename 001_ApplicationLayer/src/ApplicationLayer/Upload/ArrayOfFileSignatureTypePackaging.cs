/*
 * Packaging wrapper whose single Item is written as a SplitZip element when it holds an
 * ArrayOfFileSignatureTypePackagingSplitZip.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class ArrayOfFileSignatureTypePackaging
    {
        [XmlElement("SplitZip", typeof(ArrayOfFileSignatureTypePackagingSplitZip))]
        public object Item { get; set; }
    }
}
