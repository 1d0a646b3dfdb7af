/*
 * Column definition read from XML attributes; GetColumnType turns the Type text into a CLR type
 * for a DataTable column.
 */
using System;
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Definicja kolumny tabeli danych
    /// </summary>
    public class DataTableColumn
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

        public Type GetColumnType()
        {
            // An empty Type means string; any other name is resolved with throwOnError true, so an
            // unknown name throws TypeLoadException and never returns null.
            return string.IsNullOrEmpty(Type) ? typeof(string) : System.Type.GetType(Type, true);
        }
    }
}
