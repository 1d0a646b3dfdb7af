// Stand-in for DevExpress.Spreadsheet.CustomCellInplaceEditor: an in-place editor bound to a range.
namespace DevExpress.Spreadsheet
{
    public class CustomCellInplaceEditor
    {
        public CustomCellInplaceEditor(CellRange range, CustomCellInplaceEditorType editorType, object value)
        {
            Range = range;
            EditorType = editorType;
            Value = value;
        }

        public CellRange Range { get; }
        public CustomCellInplaceEditorType EditorType { get; }
        public object Value { get; }
    }
}
