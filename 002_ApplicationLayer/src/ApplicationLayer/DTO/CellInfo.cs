using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Spreadsheet;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Opis komórki tabeli danych: kolumna, wiersz, typ, formuła, szablon i powiązanie z XML
    /// </summary>
    public class CellInfo
    {
        private const string TemplateSeparator = ".";

        public CellInfo(string column, DataRow dataRow, bool readOnly, Type type, string formula = null, TemplateType templateType = TemplateType.NoTemplate, string xPath = null)
        {
            Column = column;
            DataRow = dataRow;
            ReadOnly = readOnly;
            Type = type;
            Formula = formula;
            TemplateType = templateType;
            XPath = xPath;
        }

        public string Column { get; }
        public DataRow DataRow { get; }
        public bool ReadOnly { get; set; }
        public Type Type { get; }
        public string Formula { get; set; }
        public TemplateType TemplateType { get; set; }
        public string XPath { get; set; }
        public ChoiceParent ChoiceParent { get; set; }

        /// <summary>
        /// Komórka arkusza, w której widok prezentuje dane
        /// </summary>
        public Cell Cell { get; set; }

        /// <summary>
        /// Czy wartość w arkuszu różni się od wartości do zapisu (np. zaokrąglenie); wtedy zapisywana jest PlainValue
        /// </summary>
        public bool ValueDamaged { get; set; }
        public object PlainValue { get; set; }

        /// <summary>
        /// Tekst komórki nazwy dla wierszy tworzonych z szablonu
        /// </summary>
        public static string GetFormatedTextForTemplateCell(TemplateType templateType, List<string> values = null)
        {
            switch (templateType)
            {
                case TemplateType.UserAdditionalElement:
                    return string.Join(TemplateSeparator, values ?? new List<string>());
                case TemplateType.OtherAdditionalElement:
                    return "Pozostałe";
                default:
                    return values != null ? string.Join(TemplateSeparator, values) : string.Empty;
            }
        }

        /// <summary>
        /// Wartości odczytane z tekstu komórki nazwy utworzonej z szablonu
        /// </summary>
        public static List<string> GetValuesForTemplateCell(TemplateType templateType, string text)
        {
            if (templateType != TemplateType.UserAdditionalElement || text == null)
                return null;

            return text.Split(new[] { TemplateSeparator }, StringSplitOptions.None).Select(v => v.Trim()).ToList();
        }
    }
}
