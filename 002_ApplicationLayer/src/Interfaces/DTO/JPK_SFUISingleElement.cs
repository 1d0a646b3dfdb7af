/*
 * One schema element mapped to its UI names, all read from XML attributes of an Element item in
 * JPK_SFUINamesMap.SingleElements, with MainTitle and Default flags.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class JPK_SFUISingleElement
    {
        [XmlAttribute]
        public string SchemaElementName { get; set; }

        [XmlAttribute]
        public string UIElementName { get; set; }

        /// <summary>
        /// Nazwa w UI dla elementu wielokrotnego
        /// </summary>
        [XmlAttribute]
        public string UIElementNameMulti { get; set; }

        [XmlAttribute]
        public bool MainTitle { get; set; }

        [XmlAttribute]
        public bool Default { get; set; }
    }
}
