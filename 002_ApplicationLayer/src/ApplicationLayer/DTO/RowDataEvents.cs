using System.Collections.Generic;
using DevExpress.Spreadsheet;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Utworzono dane wiersza (komórki do pokazania w arkuszu)
    /// </summary>
    public delegate void CreatedRowDataEvent(object sender, List<CellInfo> cells, MainElementData mainElementData);

    /// <summary>
    /// Usuwane są dane wiersza (komórki do usunięcia z arkusza)
    /// </summary>
    public delegate void DeletingRowDataEvent(object sender, List<CellInfo> cells, MainElementData mainElementData);

    /// <summary>
    /// Wstawiono wiersze elementu do tabeli danych (zakres od/do w arkuszu)
    /// </summary>
    public delegate void InsertingElementEvent(MainElementData mainElementData, Worksheet worksheet, int fromRowIndex, int toRowIndex, bool copyFormat);
}
