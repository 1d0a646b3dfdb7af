using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Nazwa w UI grupy wyboru o podanych elementach
    /// </summary>
    public class JPK_SFUIGroupElement
    {
        [XmlAttribute]
        public string UIElementName { get; set; }

        [XmlElement("Choice")]
        public List<string> ChoiceSchemaElementNames { get; set; } = new List<string>();
    }
}
