// Stand-in for DevExpress.Spreadsheet.Workbook: an in-memory workbook.
namespace DevExpress.Spreadsheet
{
    public class Workbook : IWorkbook
    {
        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();
    }
}
