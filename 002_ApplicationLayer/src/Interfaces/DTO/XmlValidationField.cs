using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class XmlValidationField
    {
        /// <summary>
        /// XPath nazwy jednostki
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// XPath NIP jednostki
        /// </summary>
        [XmlAttribute]
        public string NIP { get; set; }
    }
}
