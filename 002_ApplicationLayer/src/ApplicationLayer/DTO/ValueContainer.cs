using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Element grupujący kwoty, których kolumny mają nazwę z prefiksem kontenera lub aliasem
    /// </summary>
    public class ValueContainer
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Alias { get; set; }
    }
}
