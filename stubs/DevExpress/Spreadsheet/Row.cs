// Stand-in for DevExpress.Spreadsheet.Row: a worksheet row and its height.
namespace DevExpress.Spreadsheet
{
    public class Row
    {
        public double Height { get; set; }
    }
}
