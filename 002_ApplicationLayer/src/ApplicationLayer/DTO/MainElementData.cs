/*
 * Holds one main category of a report: its instance element, a DataTable built from configuration,
 * and lists of cells, XML rows and choice parents that callers fill. The constructor works out the
 * names and paths. The three Create* methods read the category's View section from a config
 * repository, and use the redirected repository whenever one is given.
 * CreateViewGenerationParameters rebuilds the table columns and, when attachments are configured,
 * creates Attachments; until it runs, ViewParams and Attachments are null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using PrilaDex.JPK_SF.ApplicationLayer.Extensions;
using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
using PrilaDex.JPK_SF.Interfaces.Repositories;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Główna kategoria sprawozdania (zakładka edytora): tabela danych, wiersze drzewa XML, komórki i parametry widoku
    /// </summary>
    public class MainElementData
    {
        private const string VIEW_SECTION = "View";

        public MainElementData(InstanceElement instElem, int index, bool isMultiple, Type amountType)
        {
            InstElem = instElem;
            Index = index;
            AmountType = amountType;
            Name = instElem.QualifiedName.Name;
            // The document path gets a 1-based occurrence index, so an instance XPath "/A/B" with
            // index 0 becomes "/A/B[1]".
            XPath = string.Format("{0}[{1}]", instElem.XPath, index + 1);
            ConfigXPath = "/" + Name;
            // When the category can repeat, table names stay distinct: Name "X" with index 1 gives
            // "X_2", and a single occurrence keeps "X".
            Table = new DataTable(isMultiple ? string.Format("{0}_{1}", Name, index + 1) : Name);
        }

        public string Name { get; }
        public int Index { get; }
        public Type AmountType { get; }
        public InstanceElement InstElem { get; }

        /// <summary>
        /// XPath elementu w dokumencie (z indeksem wystąpienia)
        /// </summary>
        public string XPath { get; }

        /// <summary>
        /// XPath elementu w pliku konfiguracyjnym schematu
        /// </summary>
        public string ConfigXPath { get; }

        public XElement ConfigElement { get; set; }
        public DataTable Table { get; }
        public List<CellInfo> Cells { get; } = new List<CellInfo>();
        public List<XElemRow> XRows { get; } = new List<XElemRow>();
        public List<ChoiceParent> ChoiceParents { get; } = new List<ChoiceParent>();
        public Attachments Attachments { get; private set; }

        public ViewGenerationParameters ViewParams { get; private set; }
        public ViewPresentationParameters ViewPresentationParams { get; private set; }
        public XElement ComparisonParams { get; private set; }

        public void CreateViewPresentationParameters(IXMLConfigRepository configRepository, IXMLConfigRepository redirectedConfigRepository, string elementConfigXPath, string redirectedElementXPath)
        {
            var view = GetViewElement(configRepository, redirectedConfigRepository, elementConfigXPath, redirectedElementXPath);
            // When no View element is found, the ?. chain short-circuits to null and ?? gives
            // default parameters.
            ViewPresentationParams = view?.Element("Presentation").FromXElement<ViewPresentationParameters>() ?? new ViewPresentationParameters();
        }

        public void CreateViewGenerationParameters(IXMLConfigRepository configRepository, IXMLConfigRepository redirectedConfigRepository, string elementConfigXPath, string redirectedElementXPath, bool jpkSFTypesConvention)
        {
            var view = GetViewElement(configRepository, redirectedConfigRepository, elementConfigXPath, redirectedElementXPath);
            ViewParams = view.FromXElement<ViewGenerationParameters>() ?? new ViewGenerationParameters();

            // The columns are cleared first so that calling this again rebuilds them; adding a
            // column name twice would throw DuplicateNameException.
            Table.Columns.Clear();
            foreach (var column in ViewParams.Columns)
            {
                // Under the JPK_SF types convention, columns listed in ValueElements take the
                // constructor's AmountType, and all other columns use the type named in their
                // definition.
                var type = jpkSFTypesConvention && ViewParams.ValueElements.Contains(column.Name) ? AmountType : column.GetColumnType();
                // New rows start with the zero value in value-type columns (0m for decimal, false
                // for bool) and with DBNull in reference-type columns.
                Table.Columns.Add(new DataColumn(column.Name, type) { Caption = column.Title, DefaultValue = type.IsValueType ? Activator.CreateInstance(type) : DBNull.Value });
            }

            if (ViewParams.Attachments != null)
            {
                // Attachments gets this instance and is created only when the View section defines
                // attachments; otherwise it stays null.
                Attachments = new Attachments(this);
                Attachments.Create();
            }
        }

        public void CreateComparisonParameters(IXMLConfigRepository configRepository, IXMLConfigRepository redirectedConfigRepository, string elementConfigXPath, string redirectedElementXPath)
        {
            // ComparisonParams stays null when there is no View element or no Comparison element
            // inside it.
            ComparisonParams = GetViewElement(configRepository, redirectedConfigRepository, elementConfigXPath, redirectedElementXPath)?.Element("Comparison");
        }

        private static XElement GetViewElement(IXMLConfigRepository configRepository, IXMLConfigRepository redirectedConfigRepository, string elementConfigXPath, string redirectedElementXPath)
        {
            // A non-null redirected repository takes priority and only its path is used; for
            // example, "/Bilans" becomes "/Bilans/View".
            return redirectedConfigRepository != null
                ? redirectedConfigRepository.GetElement(redirectedElementXPath + "/" + VIEW_SECTION)
                : configRepository.GetElement(elementConfigXPath + "/" + VIEW_SECTION);
        }
    }
}
