// Stand-in for DevExpress.Spreadsheet.CustomCellInplaceEditorCollection: the in-place editors of a worksheet.
using System.Collections.Generic;

namespace DevExpress.Spreadsheet
{
    public class CustomCellInplaceEditorCollection : List<CustomCellInplaceEditor>
    {
        public void Add(CellRange range, CustomCellInplaceEditorType editorType, object value)
        {
            Add(new CustomCellInplaceEditor(range, editorType, value));
        }
    }
}
