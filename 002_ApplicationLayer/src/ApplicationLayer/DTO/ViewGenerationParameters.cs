/*
 * Settings deserialized from a category's View section. Properties missing from the XML keep the
 * initializer values shown here, while Attachments stays null unless configured, and
 * MainElementData creates attachments only in that case.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Parametry budowy tabeli danych głównej kategorii (sekcja View konfiguracji schematu)
    /// </summary>
    public class ViewGenerationParameters
    {
        public int MinElementLevel { get; set; }
        /// <summary>
        /// int.MaxValue leaves the element depth unbounded by default, while MinElementLevel
        /// defaults to 0.
        /// </summary>
        public int MaxElementLevel { get; set; } = int.MaxValue;
        public int PositionNumberingStartLevel { get; set; } = 1;
        public string PositionNumberSeparator { get; set; } = "_";
        public bool? PositionNumberSeparatorMustExist { get; set; } = false;

        public string NameOfNameColumn { get; set; } = "Nazwa";
        public string NameOfValueColumn { get; set; } = "Wartosc";
        public string NameOfButtonsColumn { get; set; } = "Akcje";

        /// <summary>
        /// Each &lt;Column&gt; child of the Columns element becomes one DataTableColumn, and these
        /// columns, in this order, make up the category's DataTable.
        /// </summary>
        [XmlArrayItem("Column")]
        public List<DataTableColumn> Columns { get; set; } = new List<DataTableColumn>();

        /// <summary>
        /// Column names listed here take the owner's AmountType when the JPK_SF types convention is
        /// on.
        /// </summary>
        [XmlArrayItem("Name")]
        public List<string> ValueElements { get; set; } = new List<string>();

        [XmlArrayItem("Name")]
        public List<string> ElementsToSkip { get; set; } = new List<string>();

        [XmlArrayItem("Name")]
        public List<string> ElementsToPass { get; set; } = new List<string>();

        [XmlArrayItem("Name")]
        public List<string> DoNotUseNumberWithName { get; set; } = new List<string>();

        [XmlArrayItem("Name")]
        public List<string> DoNotProcessElements { get; set; } = new List<string>();

        public List<ValueContainer> ValueContainers { get; set; } = new List<ValueContainer>();

        public List<AdditionalElement> AdditionalElements { get; set; } = new List<AdditionalElement>();

        /// <summary>
        /// The basic add button is used when the XML names none.
        /// </summary>
        public RowActionsCellInfo.RowActionsTypes AddButtonTemplate { get; set; } = RowActionsCellInfo.RowActionsTypes.ButtonTemplateAddBasic;

        public List<FieldMapping> FieldMapping { get; set; } = new List<FieldMapping>();

        /// <summary>
        /// Has no initializer, so it is null unless the XML contains it.
        /// </summary>
        public AttachmentsDefinition Attachments { get; set; }
    }
}
