using System;
using System.Collections.Generic;
using System.Linq;

namespace PrilaDex.JPK_SF.Interfaces
{
    /// <summary>
    /// Grupa wyboru (xsd:choice) elementu schematu prezentowana w drzewie opcji
    /// </summary>
    public class SchemaUIElementChoice
    {
        public string Group { get; set; }

        public string UIGroup { get; set; }

        public UIItem[] Items { get; set; }

        public UIItem SelectedItem { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// Wybór nadrzędny i nazwy jego pozycji, przy których ten wybór ma znaczenie
        /// </summary>
        public Tuple<SchemaUIElementChoice, List<string>> ParentChoice { get; set; }

        public bool ParentsAllowMeUIEnable
        {
            get
            {
                return ParentChoice == null
                    || (ParentChoice.Item1.ParentsAllowMeUIEnable && ParentChoice.Item1.SelectedItem != null && ParentChoice.Item2.Contains(ParentChoice.Item1.SelectedItem.Name));
            }
        }

        public string ItemsSignature => GetSignature(Items?.Select(i => i.Name) ?? Enumerable.Empty<string>());

        public static string GetSignature(IEnumerable<string> names)
        {
            return string.Join("|", names);
        }
    }
}
