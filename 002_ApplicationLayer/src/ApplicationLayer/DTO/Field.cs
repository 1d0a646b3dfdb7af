using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Pole prezentowane w arkuszu poza tabelą (np. plik z treścią), powiązane z elementem wartości i elementem treści
    /// </summary>
    public class Field
    {
        private XElemRow valueRow;
        private XElemRow contentRow;

        [XmlAttribute]
        public string XmlElement { get; set; }

        [XmlAttribute]
        public string XmlContentElement { get; set; }

        /// <summary>
        /// Czy wartość pola jest edytowana (i zapisywana) w arkuszu
        /// </summary>
        [XmlAttribute]
        public bool Editor { get; set; }

        [XmlIgnore]
        public string Name { get; private set; }

        [XmlIgnore]
        public string Value { get; set; }

        [XmlIgnore]
        public string Content { get; set; }

        public bool IsAttachment
        {
            get { return !string.IsNullOrEmpty(XmlContentElement); }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Value) && string.IsNullOrEmpty(Content); }
        }

        public bool HasEditor()
        {
            return Editor || IsAttachment;
        }

        public void SetValue(string name, string value, XElemRow row)
        {
            Name = name;
            Value = value;
            valueRow = row;
        }

        public void SetContent(string content, XElemRow row)
        {
            Content = content;
            contentRow = row;
        }

        public void Clear()
        {
            Value = null;
            Content = null;
        }

        /// <summary>
        /// Wartości pola do zapisu: wiersz (XElemRow) i jego wartość
        /// </summary>
        public IDictionary<object, string> GetValues()
        {
            var values = new Dictionary<object, string>();
            if (valueRow != null)
                values[valueRow] = Value;
            if (contentRow != null)
                values[contentRow] = Content;
            return values;
        }
    }
}
