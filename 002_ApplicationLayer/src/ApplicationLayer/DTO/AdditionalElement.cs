using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Element dodatkowy (pozycja uszczegóławiająca, pozycja użytkownika, pozostałe) dopisywany do wiersza
    /// </summary>
    public class AdditionalElement
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string SchemaType { get; set; }

        [XmlAttribute]
        public AdditionalElementType Type { get; set; }

        [XmlAttribute]
        public RowActionsCellInfo.RowActionsTypes AddButtonTemplate { get; set; }
    }
}
