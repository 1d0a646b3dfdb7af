using System.Collections.Generic;
using System.Data;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Element nadrzędny wyboru (xs:choice) z listą możliwości
    /// </summary>
    public class ChoiceParent
    {
        /// <summary>
        /// XPath wiersza nadrzędnego
        /// </summary>
        public string Path { get; set; }

        public string XPath
        {
            get { return Path; }
        }

        public int MultiPosition { get; set; }
        public List<ChoiceElement> ChoiceElements { get; } = new List<ChoiceElement>();
        public List<ChoiceElement> ChoiceSequenceElements { get; } = new List<ChoiceElement>();
        public bool IsContainSequenceElements { get; set; }
        public bool AreAllChoicesLoaded { get; set; }

        /// <summary>
        /// Wiersz danych, w którym prezentowany jest wybór
        /// </summary>
        public DataRow FieldRow { get; set; }

        /// <summary>
        /// Czy wybór należy do podanego wiersza
        /// </summary>
        public bool IsRow(XElemRow row)
        {
            return row != null && string.Equals(Path, row.XPath);
        }

        /// <summary>
        /// Czy podany wiersz jest jedną z możliwości wyboru (wierszem podrzędnym)
        /// </summary>
        public bool IsChildRow(XElemRow row)
        {
            return row != null && Path != null && string.Equals(Path, row.ParentElement);
        }
    }
}
