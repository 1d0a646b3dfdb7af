/*
 * Print options in two views: SelectedSheets tuples for code, hidden from the XML serializer, and
 * the Sheets array of attribute-only Sheet items that the serializer writes and reads under the
 * name SelectedSheets.
 */
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Opcje wydruku sprawozdania, zapisywane w pliku ustawień sprawozdania
    /// </summary>
    public class JPK_SF_PrintCustomOptions : IJPK_SF_PrintCustomOptions
    {
        /// <summary>
        /// Arkusze: nazwa, czy drukować, kolejność
        /// </summary>
        [XmlIgnore]
        public List<Tuple<string, bool, int>> SelectedSheets { get; set; } = new List<Tuple<string, bool, int>>();

        [XmlArray("SelectedSheets"), XmlArrayItem("Sheet")]
        public Sheet[] Sheets
        {
            // Builds a new array on every read, so editing its items leaves SelectedSheets
            // unchanged; Item1, Item2 and Item3 become Name, IsSelected and Order.
            get { return SelectedSheets?.Select(s => new Sheet { Name = s.Item1, IsSelected = s.Item2, Order = s.Item3 }).ToArray(); }
            // A null array gives an empty list, keeping SelectedSheets non-null.
            set { SelectedSheets = value?.Select(s => Tuple.Create(s.Name, s.IsSelected, s.Order)).ToList() ?? new List<Tuple<string, bool, int>>(); }
        }

        public bool AdjustSheetFormatToPaperWidth { get; set; }

        public bool UseOptionsToAllSheets { get; set; }

        public class Sheet
        {
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            public bool IsSelected { get; set; }

            [XmlAttribute]
            public int Order { get; set; }
        }
    }
}
