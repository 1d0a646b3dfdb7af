// Stand-in for DevExpress.Spreadsheet.WorksheetCollection: the sheets of an in-memory workbook.
using System.Collections.Generic;

namespace DevExpress.Spreadsheet
{
    public class WorksheetCollection : List<Worksheet>
    {
        private Worksheet activeWorksheet;

        public Worksheet ActiveWorksheet
        {
            get { return activeWorksheet ?? (Count > 0 ? this[0] : null); }
            set { activeWorksheet = value; }
        }
    }
}
