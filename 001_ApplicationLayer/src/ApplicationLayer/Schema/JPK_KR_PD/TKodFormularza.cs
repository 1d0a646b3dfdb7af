/*
 * Form code element: two attributes and the element text are public fields with defaults, which
 * XmlSerializer writes just like properties.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Kod formularza nagłówka JPK_KR_PD
    /// </summary>
    public class TKodFormularza
    {
        [XmlAttribute]
        public string kodSystemowy = "JPK_KR_PD (1)";

        [XmlAttribute]
        public string wersjaSchemy = "1-1";

        [XmlText]
        public string Value = "JPK_KR_PD";
    }
}
