/*
 * Attachment description serialized under the XML type name Attachments, with four string values
 * written as XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    [Serializable()]
    [XmlType("Attachments")]
    public class AttachmentsDefinition
    {
        [XmlAttribute]
        public string XmlElement { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public string Content { get; set; }

        /// <summary>
        /// Starts as an empty list, so columns can be added without a null check.
        /// </summary>
        public List<DataTableColumn> Columns { get; set; } = new List<DataTableColumn>();
    }
}
