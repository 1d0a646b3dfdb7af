/*
 * One packaged file part: its ordinal number, file name, int content length and an MD5-typed hash
 * element.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.Serializable]
    [XmlType(Namespace = "http://e-dokumenty.mf.gov.pl")]
    public class FileSignatureType
    {
        public int OrdinalNumber { get; set; }
        public string FileName { get; set; }
        public int ContentLength { get; set; }
        public HashValueMD5Type HashValue { get; set; }
    }
}
