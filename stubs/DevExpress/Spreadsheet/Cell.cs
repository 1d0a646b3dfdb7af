// Stand-in for DevExpress.Spreadsheet.Cell: one cell of an in-memory worksheet with the data the view attaches to it.
using System.Drawing;

namespace DevExpress.Spreadsheet
{
    public class Cell : CellRange
    {
        public Cell(Worksheet worksheet, int rowIndex, int columnIndex)
            : base(worksheet, rowIndex, columnIndex, rowIndex, columnIndex)
        {
        }

        public int RowIndex { get { return TopRowIndex; } }

        public int ColumnIndex { get { return LeftColumnIndex; } }

        public object Tag { get; set; }

        public Protection Protection { get; } = new Protection();

        public Color FillColor { get; set; }

        public RowInfo RowInfo { get; set; }
    }
}
