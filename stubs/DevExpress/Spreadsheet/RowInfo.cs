// Stand-in: the row placement the editor view records for a cell (XPath of the row's element and of the first row after its children).
namespace DevExpress.Spreadsheet
{
    public class RowInfo
    {
        public string ParentElement { get; set; }

        public string LastChild { get; set; }
    }
}
