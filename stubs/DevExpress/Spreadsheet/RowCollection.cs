// Stand-in for DevExpress.Spreadsheet.RowCollection: worksheet rows created on first use.
using System.Collections.Generic;

namespace DevExpress.Spreadsheet
{
    public class RowCollection
    {
        private readonly Dictionary<int, Row> rows = new Dictionary<int, Row>();

        public Row this[int index]
        {
            get
            {
                if (!rows.TryGetValue(index, out var row))
                    rows[index] = row = new Row();
                return row;
            }
        }
    }
}
