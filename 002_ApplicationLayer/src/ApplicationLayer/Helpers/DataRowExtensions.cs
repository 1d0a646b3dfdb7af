using System;
using System.Data;
using System.Linq;

namespace PrilaDex.JPK_SF.ApplicationLayer.Helpers
{
    public static class DataRowExtensions
    {
        /// <summary>
        /// Czy wiersz danych nie zawiera żadnej wartości
        /// </summary>
        public static bool IsDataRowEmpty(this DataRow row)
        {
            if (row == null || !row.HasVersion(DataRowVersion.Default))
                return true; // wiersz usunięty z tabeli nie ma już danych

            return row.ItemArray.All(v => v == null || v is DBNull || string.IsNullOrWhiteSpace(v.ToString()));
        }
    }
}
