// Stand-in for DevExpress.Spreadsheet.Protection: the lock flag of a cell.
namespace DevExpress.Spreadsheet
{
    public class Protection
    {
        public bool Locked { get; set; } = true;
    }
}
