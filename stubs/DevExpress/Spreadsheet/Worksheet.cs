// Stand-in for DevExpress.Spreadsheet.Worksheet: cells, rows and in-place editors held in memory.
using System.Collections.Generic;

namespace DevExpress.Spreadsheet
{
    public class Worksheet
    {
        private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();

        public object Tag { get; set; }

        public Cell SelectedCell { get; set; }

        public RowCollection Rows { get; } = new RowCollection();

        public CustomCellInplaceEditorCollection CustomCellInplaceEditors { get; } = new CustomCellInplaceEditorCollection();

        public Cell this[int rowIndex, int columnIndex]
        {
            get
            {
                long key = ((long)rowIndex << 16) | (uint)columnIndex;
                if (!cells.TryGetValue(key, out var cell))
                {
                    cell = new Cell(this, rowIndex, columnIndex);
                    cells[key] = cell;
                }
                return cell;
            }
        }
    }
}
