// Stand-in for DevExpress.Spreadsheet.IWorkbook: the workbook the editor view hands to the commands.
namespace DevExpress.Spreadsheet
{
    public interface IWorkbook
    {
        WorksheetCollection Worksheets { get; }
    }
}
