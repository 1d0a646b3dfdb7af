using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Mapowanie podelementu elementu dodatkowego na kolumnę tabeli (DBName) lub pozycję szablonu nazwy (Item)
    /// </summary>
    public class FieldMapping
    {
        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public string DBName { get; set; }

        [XmlAttribute]
        public string Item { get; set; }
    }
}
