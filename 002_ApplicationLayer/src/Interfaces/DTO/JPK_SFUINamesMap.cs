using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Nazwy elementów schematu w UI (UIElementsMap.cfg lub plik .cfg schematu)
    /// </summary>
    public class JPK_SFUINamesMap
    {
        [XmlArrayItem("Element")]
        public List<JPK_SFUISingleElement> SingleElements { get; set; } = new List<JPK_SFUISingleElement>();

        [XmlArrayItem("Group")]
        public List<JPK_SFUIGroupElement> GroupElements { get; set; } = new List<JPK_SFUIGroupElement>();
    }
}
