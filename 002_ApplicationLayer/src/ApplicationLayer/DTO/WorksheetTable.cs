/*
 * One worksheet table entry read from XML attributes: its table kind and a flag for additional
 * elements.
 */
using System.Xml.Serialization;
using PrilaDex.JPK_SF.Interfaces.Enums;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Tabela prezentowana w arkuszu
    /// </summary>
    public class WorksheetTable
    {
        [XmlAttribute]
        public WorksheetTableType Type { get; set; }

        [XmlAttribute]
        public bool HasAdditionalElements { get; set; }
    }
}
