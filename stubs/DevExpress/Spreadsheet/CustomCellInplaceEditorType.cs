// Stand-in for DevExpress.Spreadsheet.CustomCellInplaceEditorType: kinds of in-place editors.
namespace DevExpress.Spreadsheet
{
    public enum CustomCellInplaceEditorType
    {
    }
}
