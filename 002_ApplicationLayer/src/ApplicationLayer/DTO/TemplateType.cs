/*
 * Template kinds tagged with numeric Description codes, and a row that ties an XML element or
 * schema instance element to a numbered, named entry in a tree of rows. A row reaches its parent
 * through Parent and may belong to a sequence group, which then stands in for its instance
 * element.
 */
using System;
using System.ComponentModel;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    public enum TemplateType
    {
        /// <summary>
        /// The codes are strings and skip 1 to 4 and 9.
        /// </summary>
        [Description("0")]
        NoTemplate,
        [Description("5")]
        UserAdditionalElement,
        [Description("6")]
        OtherAdditionalElement,
        [Description("7")]
        AttachmentOperationsElement,
        [Description("8")]
        ChoiceSelector,
        [Description("10")]
        FieldOperationsElement,
        [Description("11")]
        RowActionsElement,
    }

    [System.Diagnostics.DebuggerDisplay("{XElemName}, {Name}")]
    public class XElemRow
    {
        public XMLGenerator.InstanceGroup InstanceGroup { get
            {
                // A sequence group, when set, takes precedence over InstElem.
                return this.SequenceElement ?? InstElem;
            } }
        public bool IsSequence => SequenceElement != null;
        public bool IsHeader { get; set; }
        public System.Xml.Linq.XElement XElem { get; set; }
        public XMLGenerator.InstanceElement InstElem { get; set; }
        public string XElemName
        {
            get
            {
                // Uses the XML element's local name first, then the instance element's qualified
                // name, else null.
                return XElem?.Name.LocalName ?? InstElem?.QualifiedName?.Name;
            }
        }
        public string XPath { get; set; }
        public int Level { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public XElemRow Parent { get; set; }

        /// <summary>
        /// Number "2" and Name "Assets" give "2. Assets"; an empty Number gives just Name.
        /// </summary>
        public string NumberWithName => !String.IsNullOrEmpty(Number) ? String.Join(". ", Number, Name) : Name;
        public string ValueContainer { get; set; }
        public string AdditionalElementRootName { get; set; }
        public string AdditionalElementSchemaType { get; set; }
        public AdditionalElementType AdditionalElementType { get; set; }
        public XMLGenerator.InstanceGroup SequenceElement { get; set; }
        public string SequenceXPath { get; set; }
        public System.Data.DataRow DataRow { get; set; }
        public int ChildOrderNumber { get; set; }
        public string ParentElement => Parent?.XPath;
        public string SequenceParent => SequenceXPath;
        /// <summary>
        /// Returns -1 when no data row or table is attached.
        /// </summary>
        public int RowIndex => DataRow?.Table?.Rows.IndexOf(DataRow) ?? -1;
    }
}
