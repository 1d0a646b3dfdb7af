/*
 * One options-tree node: schema name, position, UI name and flags from the constructor, occurrence
 * limits, and its choice groups.
 */
using System.Collections.Generic;

namespace PrilaDex.JPK_SF.Interfaces
{
    /// <summary>
    /// Element schematu prezentowany w drzewie opcji nowego sprawozdania
    /// </summary>
    public class SchemaUIElement
    {
        public SchemaUIElement(string name, int index, string uiName, bool optional, bool @checked, bool enabled, bool isUnbounded, decimal maxOccurs)
        {
            Name = name;
            Index = index;
            UIName = uiName;
            Optional = optional;
            Checked = @checked;
            Enabled = enabled;
            IsUnbounded = isUnbounded;
            MaxOccurs = maxOccurs;
        }

        public string Name { get; set; }

        public int Index { get; set; }

        public string UIName { get; set; }

        public bool Optional { get; set; }

        public bool Checked { get; set; }

        public bool Enabled { get; set; }

        public bool IsUnbounded { get; set; }

        public decimal MaxOccurs { get; set; }

        /// <summary>
        /// Liczba wystąpień elementu nieograniczonego w nowym sprawozdaniu
        /// </summary>
        public int UnboundedOccurence { get; set; } = 1;

        /// <summary>
        /// Get-only and created empty, so callers add groups to it instead of replacing the list.
        /// </summary>
        public List<SchemaUIElementChoice> Choices { get; } = new List<SchemaUIElementChoice>();
    }
}
