// Stand-in for DevExpress.Spreadsheet.CellRange: a rectangle of cells on a worksheet.
namespace DevExpress.Spreadsheet
{
    public class CellRange
    {
        public CellRange(Worksheet worksheet, int topRowIndex, int leftColumnIndex, int bottomRowIndex, int rightColumnIndex)
        {
            Worksheet = worksheet;
            TopRowIndex = topRowIndex;
            LeftColumnIndex = leftColumnIndex;
            BottomRowIndex = bottomRowIndex;
            RightColumnIndex = rightColumnIndex;
        }

        public Worksheet Worksheet { get; }
        public int TopRowIndex { get; }
        public int BottomRowIndex { get; }
        public int LeftColumnIndex { get; }
        public int RightColumnIndex { get; }

        public bool Contains(CellRange range)
        {
            return range != null && range.Worksheet == Worksheet
                && range.TopRowIndex >= TopRowIndex && range.BottomRowIndex <= BottomRowIndex
                && range.LeftColumnIndex >= LeftColumnIndex && range.RightColumnIndex <= RightColumnIndex;
        }

        public CellRange Resize(int rowCount, int columnCount)
        {
            return new CellRange(Worksheet, TopRowIndex, LeftColumnIndex, TopRowIndex + rowCount - 1, LeftColumnIndex + columnCount - 1);
        }
    }
}
