/*
 * Print settings contract implemented by JPK_SF_PrintCustomOptions, which stores the sheet tuples
 * in XML as Sheet items.
 */
using System;
using System.Collections.Generic;

namespace PrilaDex.JPK_SF.Interfaces.Services
{
    public interface IJPK_SF_PrintCustomOptions
    {
        /// <summary>
        /// Arkusze: nazwa, czy drukować, kolejność
        /// </summary>
        List<Tuple<string, bool, int>> SelectedSheets { get; set; }

        bool AdjustSheetFormatToPaperWidth { get; set; }

        bool UseOptionsToAllSheets { get; set; }
    }
}
