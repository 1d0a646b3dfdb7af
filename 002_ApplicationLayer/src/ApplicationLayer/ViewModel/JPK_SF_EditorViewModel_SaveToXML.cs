/*
 * Writes the editor's in-memory values back into the XML document and stores workbook formulas in
 * the XML configuration. PushRowsDataToXML works in three steps: it first rewrites the attachment
 * content of one occurrence of the main element. It then copies field values into their bound
 * elements. Finally it walks XRows in order, placing generated or re-attached elements and copying
 * DataRow values into leaf elements. ConvertValueToXMLString formats numbers for those writes.
 * SaveFormulas reads every formula through the GetAllFormulas delegate, maps each one to a
 * configuration XPath and stores it as an attribute there, then saves the configuration file once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.Extensions;
using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
  public partial class JPK_SF_EditorViewModel : INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// Mirrors IsDataLoaded, so any loaded document reports as changed whether or not it was
    /// edited.
    /// </summary>
    public bool IsDataChanged { get { return IsDataLoaded; } }

    public event EventHandler PrepeareDataToSave;

    /// <summary>
    /// Subscribers receive this view model as sender and EventArgs.Empty.
    /// </summary>
    private void OnPrepeareDataToSave()
    {
      PrepeareDataToSave?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Calls the boolean overload twice, true first and then false.
    /// </summary>
    private void RemoveEmptyOptionalElements()
    {
      RemoveEmptyOptionalElements(true);
      RemoveEmptyOptionalElements(false);
    }

    private void PushRowsDataToXML(MainElementData mainElement)
    {
      if (mainElement.Attachments != null)
      {
        // Matches by local name only, across the whole document and in document order. Index picks
        // the occurrence, so Index 2 needs at least three matches or the next check throws.
        XElement[] elements = xmlDoc.Descendants().Where(x => x.Name.LocalName.Equals(mainElement.Name)).ToArray();
        if (elements.Length < mainElement.Index + 1)
          throw new Exception(string.Format("Dokument zawiera mniej elementów '{0}' niż oczekiwano", mainElement.Name));
        if (elements.Length > 0)
        {
          XElement xmlElem = elements[mainElement.Index];
          if (xmlElem != null)
            mainElement.Attachments.Replace(xmlElem, xmlGen);
        }
      }

      foreach (Field field in mainElement.ViewPresentationParams.Fields)
      {
        // Each entry pairs a row with the text for its element. An empty field writes an empty
        // string to every bound element instead of its value.
        Dictionary<object, string> fieldValues = (Dictionary<object, string>)field.GetValues();
        foreach (var v in fieldValues)
        {
          XElemRow xerow = v.Key as XElemRow;
          if (xerow.XElem != null)
            xerow.XElem.Value = (field.IsEmpty ? string.Empty : v.Value);
        }
      }

      // The generator settings and the damaged-cell query must be set up before rows are
      // generated. The damaged query is deferred and is evaluated again at each use inside the
      // loop.
      xmlGen.WriteOptionalComplexElements = true;
      xmlGen.SetDoNotProcessElements(mainElement.ViewParams.DoNotProcessElements);
      IEnumerable<CellInfo> damaged = mainElement.Cells.Where(ci => ci.ValueDamaged);
      // Indexed loop because GetPrevSiblingRowIndex needs the position, and elements of earlier
      // rows must already be placed for later rows to attach after them.
      for (int i = 0; i < mainElement.XRows.Count; i++)
      {
        XElemRow xrow = mainElement.XRows[i];
        System.Data.DataRow dataRow = xrow.DataRow;
        XElement xe = xrow.XElem;
        // Only additional rows that have a parent are created or re-attached. Other rows keep
        // their existing XElem.
        if (xrow.AdditionalElementType != AdditionalElementType.None && xrow.Parent != null)
        {
          string additElemName = xrow.InstElem.QualifiedName.Name;
          // A non-Occur row without an element gets one generated from its schema instance. It
          // goes after the previous sibling row's element, or else after the parent's last leaf
          // child, or else at the end of the parent.
          if (xrow.AdditionalElementType != AdditionalElementType.Occur && xrow.XElem == null)
          {
            xe = XElement.Parse(xmlGen.GetElementXMLText(xrow.InstElem));
            if (xe == null)
              throw new Exception(string.Format("Błąd zapisu elementu dodatkowego '{0}'", additElemName));

            int pi = GetPrevSiblingRowIndex(mainElement.XRows, i);
            if (pi >= 0)
              mainElement.XRows[pi].XElem.AddAfterSelf(xe);
            else
            {
              XElement maxPos = xrow.Parent.XElem.Elements().LastOrDefault(e => !e.HasElements);
              if (maxPos != null)
                maxPos.AddAfterSelf(xe);
              else
                xrow.Parent.XElem.Add(xe);
            }

            xrow.XElem = xe;
          }
          else
            if (xrow.AdditionalElementType == AdditionalElementType.Occur)
          {
            // An Occur row with an element is re-inserted after its previous sibling row, or as
            // the first child of the parent.
            if (xrow.XElem != null)
            {
              int pi = GetPrevSiblingRowIndex(mainElement.XRows, i);
              if (pi >= 0)
                mainElement.XRows[pi].XElem.AddAfterSelf(xrow.XElem);
              else
                xrow.Parent.XElem.AddFirst(xrow.XElem);
            }
            else
            {
              // An Occur row without an element becomes a deep copy of its parent's element and is
              // re-parented to the grandparent. It goes after the previous sibling row, or right
              // after the copied parent. With no grandparent nothing is created.
              var parentrow = xrow.Parent;
              var upparentrow = parentrow.Parent;
              if (upparentrow != null)
              {
                xrow.XElem = new XElement(parentrow.XElem);
                xrow.Parent = upparentrow;
                int pi = GetPrevSiblingRowIndex(mainElement.XRows, i);
                if (pi >= 0)
                  mainElement.XRows[pi].XElem.AddAfterSelf(xrow.XElem);
                else
                  parentrow.XElem.AddAfterSelf(xrow.XElem);
              }
            }
          }
          else if (xrow.XElem == null)
          {
            xe = XElement.Parse(xmlGen.GetElementXMLText(xrow.InstElem));
            if (xe == null)
              throw new Exception(string.Format("Błąd zapisu elementu dodatkowego '{0}'", additElemName));

            xrow.Parent.XElem.Add(xe);

            xrow.XElem = xe;
          }

          // For Basic rows the first child receives the name-column text. Value writing then
          // targets the last child instead of the row element.
          if (xrow.AdditionalElementType == AdditionalElementType.Basic)
          {
            ((XElement)xe.FirstNode).Value = dataRow[mainElement.ViewParams.NameOfNameColumn].ToString();
            xe = (XElement)xe.LastNode;
          }
        }

        // Rows without a DataRow only get structural placement. Values come from the first
        // applicable of three sources: field mapping, value elements, or the value column.
        if (dataRow != null)
        {
          if (mainElement.ViewParams.FieldMapping.Any())
          {
            // The name cell's template type lets GetValuesForTemplateCell split the name text into
            // values selected by each mapping's Item.
            var cellInfo = mainElement.Cells.Where(x => ReferenceEquals(x.DataRow, dataRow) && x.Column == mainElement.ViewParams.NameOfNameColumn).FirstOrDefault();
            List<string> templateValues = null;
            if (cellInfo != null)
              templateValues = CellInfo.GetValuesForTemplateCell(cellInfo.TemplateType, xrow.DataRow[mainElement.ViewParams.NameOfNameColumn].ToString());

            foreach (FieldMapping fm in mainElement.ViewParams.FieldMapping)
            {
              // Each mapping path is resolved relative to the row element through nsmgr, and only
              // leaf elements are written.
              XElement xelem = xe.XPathSelectElement(fm.Path, nsmgr);
              if (xelem != null && !xelem.HasElements)
              {
                // A matching DB column wins over template values. A null or DBNull value leaves
                // the element's current text untouched.
                if (fm.DBName != null && dataRow.Table.Columns.Contains(fm.DBName))
                {
                  object val = dataRow[fm.DBName];

                  InstanceElement xelemsch = xelem != null ? xrow.InstElem.GetChild(xelem.Name.LocalName) as InstanceElement : null;
                  XmlSchemaDatatype sdt = xelemsch?.SchemaElement?.ElementSchemaType?.Datatype;
                  // The schema datatype of the target child decides number formatting through
                  // ConvertValueToXMLString.
                  Type dataType = ResolveValueType(sdt);
                  if (val != null && !(val is DBNull))
                    xelem.Value = ConvertValueToXMLString(val, dataType);
                }
                else if (templateValues != null && fm.Item != null)
                {
                  // An Item index beyond the template value count leaves the element unchanged.
                  int itemIndex = Convert.ToInt16(fm.Item);
                  if (itemIndex < templateValues.Count)
                    xelem.Value = templateValues[itemIndex];
                }
              }
            }

            if (xrow.AdditionalElementType == AdditionalElementType.User)
            {
              // Sytuacja szczególna - element dodatkowy użytkownika - tylko element użytkownika ma jakąkolwiek wartość
              foreach (XElement xe1 in xe.Descendants().Where(e => string.IsNullOrWhiteSpace(e.Value)).ToList())
              {
                // Blank descendants are removed only when the schema allows zero occurrences. The
                // list was materialised before the loop, so removing nodes does not disturb the
                // enumeration.
                InstanceElement ie = (InstanceElement)xrow.InstElem.GetChild(new System.Xml.XmlQualifiedName(xe1.Name.LocalName, xe1.Name.NamespaceName));
                if (ie != null && ie.SchemaElement.MinOccurs == 0)
                  xe1.Remove();
              }
            }
          }
          else if (mainElement.ViewParams.ValueElements.Any())
          {
            // Each listed name is matched against direct children of the row element and must also
            // exist as a DataRow column.
            foreach (string xmlElementName in mainElement.ViewParams.ValueElements)
            {
              XElement xelem = xe.Elements().Where(e => e.Name.LocalName == xmlElementName).FirstOrDefault();
              if (xelem != null && dataRow.Table.Columns.Contains(xmlElementName))
              {
                object val = dataRow[xmlElementName];

                // A damaged cell supplies its PlainValue instead of the row value. SingleOrDefault
                // throws if two damaged cells share the same row and column.
                var cellInfo = damaged.Where(ci => ReferenceEquals(ci.DataRow, dataRow) && ci.Column == xmlElementName).SingleOrDefault();
                if (cellInfo != null)
                  val = cellInfo.PlainValue;

                if (val != null && !(val is DBNull))
                {
                  Type dataType = ResolveValueType((xrow.InstElem.GetChild(xmlElementName) as InstanceElement)?.SchemaElement?.ElementSchemaType?.Datatype);
                  xelem.Value = ConvertValueToXMLString(val, dataType);
                }
              }
            }
          }
          else if (dataRow.Table.Columns.Contains(mainElement.ViewParams.NameOfValueColumn) && !xrow.XElem.HasElements)
          {
            // This path runs only when the row element is a leaf, and the result is written to the
            // row element itself.
            XElement xelem = xe.Elements().Where(e => e.Name.LocalName == mainElement.ViewParams.NameOfValueColumn).FirstOrDefault();

            CellInfo valueCell = mainElement.Cells.Where(x => ReferenceEquals(x.DataRow, dataRow) && x.Column == mainElement.ViewParams.NameOfValueColumn).FirstOrDefault();

            if (valueCell != null && valueCell.Type == typeof(decimal))
            {
              decimal val;
              // Parsing uses the current culture with decimal point and leading sign but no group
              // separators. Under a comma-decimal culture "-1234,5" parses to -1234.5, which
              // becomes "-1234.50" when the resolved type is decimal. If parsing fails, the raw
              // cell text is written.
              if (decimal.TryParse(dataRow[mainElement.ViewParams.NameOfValueColumn].ToString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.CurrentCulture, out val))
              {
                InstanceElement xelemsch = xelem != null ? xrow.InstElem.GetChild(xelem.Name.LocalName) as InstanceElement : null;
                XmlSchemaDatatype sdt = xelemsch?.SchemaElement?.ElementSchemaType?.Datatype;
                // Without a schema datatype on the child, the type is derived from the row element
                // and its instance element instead.
                Type dataType = sdt == null ? GetXElementDataTypeFromInstanceElement(xe, xrow.InstElem) : ResolveValueType(sdt);
                xrow.XElem.Value = ConvertValueToXMLString(val, dataType);
              }
              else
                xrow.XElem.Value = dataRow[mainElement.ViewParams.NameOfValueColumn].ToString();
            }
            else
              xrow.XElem.Value = dataRow[mainElement.ViewParams.NameOfValueColumn].ToString();
          }
        }
      }
    }

    /// <summary>
    /// Integers go through Convert.ToInt32, which rounds fractions to even (2.5 gives 2). Double
    /// and decimal use "F" with invariant culture, giving two decimals with a dot, so 1234.5m
    /// becomes "1234.50". Other types use ToString, and null stays null.
    /// </summary>
    private string ConvertValueToXMLString(object obj, Type valueType)
    {
      string val;

      if (valueType == typeof(int))
        val = Convert.ToInt32(obj).ToString(CultureInfo.InvariantCulture);
      else if (valueType == typeof(double))
        val = Convert.ToDouble(obj).ToString("F", CultureInfo.InvariantCulture);
      else if (valueType == typeof(decimal))
        val = Convert.ToDecimal(obj).ToString("F", CultureInfo.InvariantCulture);
      else
        val = obj?.ToString();

      return val;
    }

    private void SaveFormulas()
    {
      // GetAllFormulas must be assigned before saving.
      if (GetAllFormulas == null)
        throw new InvalidOperationException("Brak metody do pobrania formuł dla całego skoroszytu.");

      Dictionary<string, string> allFormulas = GetAllFormulas();
      // A null or empty formula set returns without saving the configuration file.
      if (allFormulas != null && allFormulas.Count() > 0)
      {
        String newRoot = string.Empty;
        // Passing the repository by ref lets the root redirection replace xsdConfigRepository
        // before any formula is resolved.
        xmlConfigRedirectionService.GetRedirection(string.Empty, ref xsdConfigRepository, ref newRoot);
        foreach (var formula in allFormulas)
        {
          // The first main element whose XPath prefixes the formula key is taken, so the order of
          // mainElements decides overlapping prefixes.
          MainElementData mainElement = mainElements.FirstOrDefault(me => formula.Key.StartsWith(me.XPath));
          if (mainElement != null)
          {
            string xpath = GetFormulaConfigXPath(formula.Key, mainElement.Name);

            IXMLConfigRepository xsdrep = xsdConfigRepository;
            // Per-segment redirection may swap the schema repository and rename the root. Replace
            // affects every occurrence of the segment text, so "/A/B" with new root "C" becomes
            // "/C/B".
            string firstXPathSegment = xpath.Split('/').First(x => !string.IsNullOrWhiteSpace(x));
            firstXPathSegment = firstXPathSegment.RemoveIndexesFromXPath();
            string newRoot2 = string.Empty;
            xmlConfigRedirectionService.GetRedirection("/" + firstXPathSegment, ref xsdrep, ref newRoot2);
            string xpath2 = string.IsNullOrEmpty(newRoot2) ? xpath : xpath.Replace(firstXPathSegment, newRoot2);
            xpath2 = xpath2.RemoveIndexesFromXPath();
            string xsdformula = null;
            // The standard formula is read only when standard formulas are enabled. Otherwise
            // xsdformula stays null.
            if (documentContext.CreationParameters.UseStandardFormulas)
            {
              XElement xsdelem = xsdrep.GetElement(xpath2);
              if (xsdelem != null && xsdelem.HasAttributes)
              {
                xsdformula = xsdelem.Attribute(FORMULA_ATTR)?.Value;
              }
            }

            // Lookup in the configuration uses the original, unredirected XPath with its indexes.
            XElement xelem = xmlConfigRepository.GetElement(xpath);
            if (xelem == null)
            {
              // Nie należy tworzyć elementu, w sytuacji gdy...:
              // 1. Formuła wyliczona przez GTK nie ma zdefiniowanej formuły standardowej i nie istnieje dla niej element konfiguracyjny
              // 2. Formuła wyliczona przez GTK ma takie samą zdefiniowaną formułę standardową jak ta zdefiniowana w konfiguracji
              if (
                (xsdformula == null && string.IsNullOrWhiteSpace(formula.Value))
                || (xsdformula != null && xsdformula.TrimStart('=') == formula.Value.TrimStart('='))
                )
                continue;

              // A missing element is created with an empty value, only when the formula is
              // non-empty without a standard one or differs from the standard one, ignoring
              // leading '='.
              xelem = xmlConfigRepository.SetElementValue(xpath, string.Empty);
            }

            if (xelem != null)
            {
              // An existing attribute is rewritten only when its value differs. Otherwise the
              // attribute is added.
              XAttribute xa = (xelem.HasAttributes && xelem.Attribute(FORMULA_ATTR) != null) ? xelem.Attribute(FORMULA_ATTR) : null;
              if (xa != null)
              {
                if (xa.Value != formula.Value)
                  xa.Value = formula.Value;
              }
              else
                xelem.SetAttributeValue(FORMULA_ATTR, formula.Value);
            }
          }
        }
        // The configuration file is saved once, after all formulas are processed.
        xmlConfigRepository.SaveXMLFile();
      }
    }
  }
}
