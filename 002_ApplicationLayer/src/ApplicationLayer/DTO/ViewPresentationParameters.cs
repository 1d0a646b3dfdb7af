/*
 * Presentation settings for a category's worksheet, deserialized from the View/Presentation
 * element: the worksheet tables and the fields shown outside the table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrilaDex.JPK_SF.Interfaces.Enums;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Parametry prezentacji głównej kategorii w arkuszu (tabele arkusza, pola)
    /// </summary>
    public class ViewPresentationParameters
    {
        public List<WorksheetTable> WorksheetTables { get; set; } = new List<WorksheetTable>();

        public List<Field> Fields { get; set; } = new List<Field>();

        [XmlIgnore]
        public WorksheetTable MainTable
        {
            // Gives the first table of type Main, or null when none is configured; it is worked
            // out on each read and XmlIgnore keeps it out of serialization.
            get { return WorksheetTables.FirstOrDefault(t => t.Type == WorksheetTableType.Main); }
        }
    }
}
