using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using DevExpress.Spreadsheet;
using DevExpress.Mvvm;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.Extensions;
using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
using System.Data;
using System.Windows.Input;
using System.Globalization;
using PrilaDex.JPK_SF.Interfaces;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Services;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using System.Runtime.Caching;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    /// <summary>
    /// View model zarządzający dokumentem Edytora e-Sprawozdań
    /// </summary>
    public partial class JPK_SF_EditorViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Static helper methods

        /// <summary>
        /// Sprawdza czy dana jest typu decimal, która została zaokrąglona jako string bez członu po przecinku
        /// Jeżeli tak to dokleja do danej człon po przecinku 
        /// </summary>
        /// <param name="value">Wartość dana do sprawdzenia</param>
        /// <param name="valueType">Oczekiwany typ wartości</param>
        /// <returns>Poprawiona wartość</returns>
        private static string TryFixDecimalValue(string value, Type valueType)
        {
            // Only decimal-typed values are touched. The input is read with the invariant culture,
            // without thousands separators, so "1,234" fails to parse and is returned unchanged.
            if (valueType != typeof(decimal)) return value;
            if (!decimal.TryParse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var decValue))
                return value;
            // "F" without precision uses the current culture's NumberDecimalDigits. In a culture
            // with two digits and a comma separator, "12" becomes "12,00" and "12.5" becomes
            // "12,50".
            return decValue.ToString("F", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Konwertuje typ z dokumentu .XSD na typ C#
        /// </summary>
        /// <param name="dataType">Dane pobrane z dokumentu .XSD</param>
        /// <returns>Resolwer typu (if(dataType == null) typ string)</returns>
        private static System.Type ResolveValueType(XmlSchemaDatatype dataType)
        {
            if (dataType == null) return typeof(string);
            // .NET reports xs:integer with ValueType decimal. Only the exact xs:integer type code
            // is mapped to int; derived integer types keep decimal.
            if (dataType.ValueType == typeof(decimal) && dataType.TypeCode == XmlTypeCode.Integer)
                return typeof(int);
            return dataType.ValueType;
        }

        #endregion Static helper methods

        /// <summary>
        /// Dodaje dane w postacji tekstu do wiersza danych w aktualnie przetwarzanym elemencie głównym
        /// </summary>
        /// <param name="dataRow">Wiersz danych</param>
        /// <param name="name">Nazwa kolumny docelowej w wierszu danych</param>
        /// <param name="value">Wartość, która ma być ustawiona w kolumnie docelowej</param>
        /// <param name="xPath">XPath kontrolki</param>
        /// <param name="readOnly">Tryb ReadOnly dla kolumny docelowej</param>
        /// <param name="type">Typ danych w kolumnie docelowej</param>
        /// <param name="formula">Wyliczenie w formacie CalcEngine</param>
        /// <param name="choiceParent">Obiekt, którego kontrolka typu Choice jest częścią</param>
        private void AddTextValueToRow(DataRow dataRow,
            string name,
            string value,
            string xPath,
            bool readOnly,
            Type type,
            string formula = null,
            ChoiceParent choiceParent = null)
        {
            dataRow[name] = value;

            var cellInfo = new CellInfo(name, dataRow,
                readOnly,
                type,
                formula,
                TemplateType.NoTemplate)
            {
                XPath = xPath
            };

            // A choice parent turns the cell into a ChoiceSelector template. Without one it stays
            // NoTemplate.
            if (choiceParent != null)
            {
                cellInfo.ChoiceParent = choiceParent;
                cellInfo.TemplateType = TemplateType.ChoiceSelector;
            }

            currMainElement.Cells.Add(cellInfo);
        }

        /// <summary>
        /// Dodaje dane do wiersza danych w aktualnie przetwarzanym elemencie głównym
        /// </summary>
        /// <param name="dataRow">Wiersz danych</param>
        /// <param name="name">Nazwa kolumny docelowej w wierszu danych</param>
        /// <param name="value">Wartość, która ma być ustawiona w kolumnie docelowej</param>
        /// <param name="valueType">Typ danych w kolumnie docelowej</param>
        /// <param name="xPath">XPath kontrolki</param>
        /// <param name="formula">Wyliczenie w formacie CalcEngine</param>
        private void AddValueToRow(DataRow dataRow,
            string name, string value,
            Type valueType,
            string xPath = null,
            string formula = null)
        {
            if (valueType == typeof(decimal))
            {
                // NumberStyles.Any with the invariant culture accepts "," as a thousands
                // separator, plus exponents and currency symbols. For example "1,234.5" becomes
                // 1234.5. On a parse failure the column keeps its current value, but the cell is
                // still registered.
                if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var v))
                {
                    dataRow[name] = v;
                }
            }
            else if (valueType == typeof(int))
            {
                if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var v))
                {
                    dataRow[name] = v;
                }
            }

            currMainElement.Cells.Add(new CellInfo(name,
                dataRow,
                false,
                valueType,
                formula)
            {
                XPath = xPath
            });
        }

        /// <summary>
        /// Status Prezentacji Kwot aktualnego dokumentu
        /// </summary>
        private AmountPresentationStatus AmountStatus => documentContext.CreationParameters?.AmountStatus ?? AmountPresentationStatus.SkipGrosze;

        /// <summary>
        /// Typ wartości kwotowej aktualnego dokumentu
        /// </summary>
        private System.Type AmountType => AmountStatus == AmountPresentationStatus.UseGrosze ? typeof(int) : typeof(double);

        /// <summary>
        /// Dodaje do wiersza podrzędnego wiersz danych dla dodatkowych elementów
        /// Obsługuje programowo zdefiniowane elementy jak rozbudowane dodatkowe informacje
        /// </summary>
        /// <param name="parentRow">Wiersz podrzędny element</param>
        /// <param name="ie">Obiekt reprezentujący element w strukturze .XSD</param>
        /// <param name="node">Węzeł .XML</param>
        /// <param name="level">Poziom zagłębienia w strukturze</param>
        /// <param name="type">Rodzaj dodatkowej definicji</param>
        /// <param name="multiPosition">Pozycja w przypadku wielokrotności wystąpień</param>
        /// <returns></returns>
        private bool AddRowForAdditionalElements(XElemRow parentRow,
            InstanceElement ie,
            XNode node,
            int level,
            AdditionalElementType type,
            int multiPosition)
        {
            #region IndexedXPath
            
            string instXPath = GetIndexedXPath(currMainElement, parentRow, ie.XPath, multiPosition);
            
            #endregion IndexedXPath

            #region User Additional Data Mapping

            // When a field mapping is configured, this branch is taken for every
            // AdditionalElementType. The Basic branch below runs only without a mapping. User and
            // Other elements without a mapping add no row.
            if (currMainElement.ViewParams.FieldMapping.Any())
            {
                // nie ma ograniczenia na wielokrotność wystąpień tego pola, 
                // zatem jeśli przyjdzie więcej niż jeden węzeł do pętli forach obsłużymy je wszystkie
                for (; node != null; node = null)
                {
                    var childXElement = node as XElement;

                    var row = currMainElement.Table.NewRow();
                    // The ButtonTemplateDelete marker makes the row deletable, as a row added for
                    // additional data.
                    row[currMainElement.ViewParams.NameOfButtonsColumn] = RowActionsCellInfo.RowActionsTypes.ButtonTemplateDelete; // jako wiersz definiowany przez użytkownika

                    var itemNrs = new List<string>();
                    foreach (var field in currMainElement.ViewParams.FieldMapping)
                    {
                        var childXElem = childXElement.XPathSelectElement(field.Path, nsmgr);

                        if (childXElem != null)
                        {
                            if (field.DBName != null && row.Table.Columns.Contains(field.DBName))
                            {
                                // The row comes fresh from NewRow, so this reads the column's
                                // default value, which is DBNull unless the column defines a
                                // DefaultValue.
                                var columnValue = row[field.DBName];
                                if (columnValue != null)
                                {
                                    if (!(columnValue is DBNull)) // nie jest null
                                    {
                                        var valueType = GetXElementDataTypeFromInstanceElement(childXElem, ie);
                                        if (valueType != null)
                                        {
                                            AddValueToRow(row,
                                                field.DBName,
                                                childXElem.Value, // od razu wartość
                                                valueType,
                                                instXPath);
                                        }
                                    }
                                    else if (columnValue is DBNull && type == AdditionalElementType.Basic)
                                    {
                                        // The first child node must be an element, because the
                                        // cast throws on a text node.
                                        AddTextValueToRow(row, currMainElement.ViewParams.NameOfNameColumn,
                                            ((XElement) childXElement.FirstNode).Value,
                                            instXPath,
                                            false, 
                                            typeof(string));
                                    }
                                }
                            }
                            else if (field.Item != null)
                            {
                                // wyciągamy numer
                                var num = Convert.ToInt16(field.Item);

                                // dodajemy do listy wartość tego wiersza
                                itemNrs.Add(childXElem.Value);
                            }
                        }
                    }

                    // jeżeli mamy szablon dla nazwy wiersza, który wykorzysta wartości podane w powyższej pętli 'foreach'
                    if (type != AdditionalElementType.Basic)
                    {
                        // The name cell is registered with type int although it holds template
                        // text. Its TemplateType is set below.
                        var nameCellInfo = new CellInfo(currMainElement.ViewParams.NameOfNameColumn, row,
                            false,
                            typeof(int),
                            null, TemplateType.NoTemplate)
                        {
                            XPath = instXPath
                        };

                        if (AdditionalElementType.User == type) // szablon dla nazwy wiersza z dodatkowymi danymi zdefiniowanymi przez użytkownika
                        {
                            row[currMainElement.ViewParams.NameOfNameColumn] =
                                CellInfo.GetFormatedTextForTemplateCell(TemplateType.UserAdditionalElement, itemNrs);
                            nameCellInfo.TemplateType = TemplateType.UserAdditionalElement;
                        }
                        else if (AdditionalElementType.Other == type) // szablon dla nazwy wiersza z dodatkowymi danymi zdefiniowanymi programowo
                        {
                            row[currMainElement.ViewParams.NameOfNameColumn] =
                                CellInfo.GetFormatedTextForTemplateCell(TemplateType.OtherAdditionalElement);
                            nameCellInfo.TemplateType = TemplateType.OtherAdditionalElement;
                        }

                        // dodajemy info do szablonu nazwy wiersza
                        currMainElement.Cells.Add(nameCellInfo);
                    }

                    // dodajemy wiersz danych
                    currMainElement.Table.Rows.Add(row);

                    var el = new XElemRow
                    {
                        InstElem = ie, 
                        XElem = childXElement, 
                        XPath = instXPath, 
                        Level = level,
                        Name = ie.Documentation ?? ie.QualifiedName.Name,
                        Parent = parentRow, 
                        AdditionalElementType = type, 
                        DataRow = row
                    };
                    currMainElement.XRows.Add(el);
                }
            }
            else if (type == AdditionalElementType.Basic)
            {
                // nie ma ograniczenia na wielokrotność wystąpień tego pola, 
                // zatem jeśli przyjdzie więcej niż jeden węzeł do pętli forach obsłużymy je wszystkie
                for (; node != null; node = null)
                {
                    var firstNodeChild = node as XElement;
                    // In a Basic element the first child supplies the row name and the last child
                    // holds the amount elements. The first child must be an element for the cast
                    // in the call below.
                    var lastNodeChild = firstNodeChild.LastNode as XElement;

                    var row = currMainElement.Table.NewRow();
                    // Basic rows carry the same delete marker as mapped rows.
                    row[currMainElement.ViewParams.NameOfButtonsColumn] = RowActionsCellInfo.RowActionsTypes.ButtonTemplateDelete;
                    
                    AddTextValueToRow(row, currMainElement.ViewParams.NameOfNameColumn, 
                        ((XElement) firstNodeChild.FirstNode).Value,
                        instXPath,
                        false, 
                        typeof(string));

                    // Elementy dla pól data
                    var values = GetValueElements(lastNodeChild, ie);
                    foreach (var value in values)
                    {
                        var valueType = GetXElementDataTypeFromInstanceElement(value, ie);
                        if (valueType != null)
                        {
                            AddValueToRow(
                                row,
                                value.Name.LocalName,
                                value.Value,
                                valueType,
                                instXPath);
                        }
                    }

                    // dodajemy wiersz danych
                    currMainElement.Table.Rows.Add(row);

                    var el = new XElemRow
                    {
                        InstElem = ie, 
                        XElem = firstNodeChild, 
                        XPath = instXPath, 
                        Level = level, 
                        Name = ie.Documentation ?? ie.QualifiedName.Name,
                        Parent = parentRow, 
                        AdditionalElementType = type, 
                        DataRow = row
                    };
                    currMainElement.XRows.Add(el);
                }
            }

            #endregion User Additional Data Mapping

            // Always returns true. A missing node or an unhandled type simply adds nothing.
            return true;
        }
        
        private Type GetXElementDataTypeFromInstanceElement(XElement xe, InstanceElement ie)
        {
            if (xe == null || ie == null) return null;
            var ieqName = new XmlQualifiedName(xe.Name.LocalName, xe.Name.NamespaceName);
            // Matches on local name and namespace. The element may be ie itself or one of its
            // direct children; deeper descendants are not found.
            var childIE = ie.QualifiedName == ieqName ? ie : ie?.GetChild(ieqName) as InstanceElement;
            var dataType = childIE?.SchemaElement?.ElementSchemaType?.Datatype;
            // A null result tells callers to skip the value.
            if (dataType == null) return null;
            return ResolveValueType(dataType);
        }

        /// <summary>
        /// Converts a schema XPath into an instance XPath by swapping the parent's schema prefix
        /// for its indexed instance path. Example: with parent InstElem.XPath "/A/B", parent XPath
        /// "/A/B[2]" and xPath "/A/B/C", the result is "/A/B[2]/C". With index 3 it is
        /// "/A/B[2]/C[3]".
        /// </summary>
        protected string GetIndexedXPath(MainElementData elementData, XElemRow parentRow, string xPath, int index = 0)
        {
            // A null or empty xPath is returned unchanged, before any argument check.
            if(string.IsNullOrEmpty(xPath)) return xPath;
            if(parentRow == null && elementData == null) throw new Exception("Błąd użycia metody GetIndexedXPath() p1 ");
            string instXPath = null;
            // The parent row takes precedence over the element data when both are given.
            if (parentRow != null)
            {
                if(string.IsNullOrEmpty(parentRow.XPath)) throw new Exception("Błąd użycia metody GetIndexedXPath() p2 ");
                if(!xPath.StartsWith(parentRow.InstElem.XPath)) throw new Exception("Błąd użycia metody GetIndexedXPath() p3");
                instXPath = xPath.Replace(parentRow.InstElem.XPath, parentRow.XPath); 
            }
            else
            {
                if(string.IsNullOrEmpty(elementData.XPath)) throw new Exception("Błąd użycia metody GetIndexedXPath() p4 ");
                if(!xPath.StartsWith(elementData.InstElem.XPath)) throw new Exception("Błąd użycia metody GetIndexedXPath() p5");
                instXPath = xPath.Replace(elementData.InstElem.XPath, elementData.XPath);
            }

            // Index 0 means a single occurrence, so no index is appended.
            if (index > 0) instXPath = AppendIndexToXPath(instXPath, index);
            return instXPath;
        }
        
        private string AppendIndexToXPath(string xPath, int index)
        {
            // A path already ending in an index must carry the same index. "/A/C[3]" with index 3
            // is returned unchanged; with index 2 it throws.
            if (xPath.EndsWith("]"))
            {
                var xPathInx = xPath.GetLastElementIndexFromXPath();
                if (xPathInx != index) throw new Exception("W przekazanym XPath jest już inny indeks");
                return xPath;
            }
            
            return $"{xPath}[{index}]";
        }

        private string GetPositionNumberFromSchema(int level, InstanceElement ie)
        {
            string positionNumber = string.Empty;
            // Below PositionNumberingStartLevel the position number is always empty.
            if (level >= currMainElement.ViewParams.PositionNumberingStartLevel)
            {
                if (ie.SchemaElement.Name.Contains(currMainElement.ViewParams.PositionNumberSeparator))
                {
                    // The last separator segment wins. With separator "_", the name "A_1_2" gives
                    // "2".
                    positionNumber = ie.SchemaElement.Name.Split(new[] { currMainElement.ViewParams.PositionNumberSeparator }, StringSplitOptions.None).Last();
                }
                else if (!currMainElement.ViewParams.PositionNumberSeparatorMustExist.Value)
                {
                    positionNumber = ie.SchemaElement.Name;
                }
            }

            return positionNumber;
        }
        
        /// <summary>
        /// Inserts a KwotaB1 element holding "0.00" into the XML when the row has other value
        /// elements but lacks KwotaB1, and the schema marks KwotaB1 as optional. Its position
        /// follows the order of ValueElements in the view parameters.
        /// </summary>
        private void AddOptional_KwotaB1(
            XElement xElem, 
            List<XElement> list,
            InstanceElement ie)
        {
            // pozycja KwotaB1 na liście elementów kwotowych
            var indx = currMainElement.ViewParams.ValueElements.IndexOf("KwotaB1");
            if (list.Any() && indx >= 0)
            {
                // have elements
                if (!list.Any(e => e.Name.LocalName == "KwotaB1"))
                {
                    // does not have optional KwotaB1 element - but instance needs to have it
                    // need to add it here
                    var optionalChildIE = ie.GetChild("KwotaB1") as InstanceElement;
                    if (optionalChildIE != null && !optionalChildIE.Required)
                    {
                        // add it
                        var opcionalElem = new XElement(XName.Get(
                            optionalChildIE.SchemaElement.QualifiedName.Name, 
                            optionalChildIE.SchemaElement.QualifiedName.Namespace));
                        // Uses "." as the separator, in the invariant form that the
                        // invariant-culture parsing in AddValueToRow accepts.
                        opcionalElem.Value = "0.00";
                        
                        // If KwotaB1 is first in ValueElements, it goes before the first collected
                        // element. Otherwise it goes after the nearest preceding configured
                        // element present in the list. For example, with ValueElements [KwotaA,
                        // KwotaB1, KwotaB] and only KwotaA present, it is placed right after
                        // KwotaA.
                        if (indx == 0) list.First().AddBeforeSelf(opcionalElem);
                        else
                        {
                            for (int i = indx - 1; i >= 0; i--)
                            {
                                // search elem before optional
                                var beforeElement = list.FirstOrDefault(e => e.Name.LocalName == currMainElement.ViewParams.ValueElements[i]);
                                if (beforeElement != null)
                                {
                                    beforeElement.AddAfterSelf(opcionalElem);
                                    break;
                                }
                                // Reached only when none of the elements configured before KwotaB1
                                // is in the list, so the new element has no anchor.
                                if (i == 0)throw new Exception("Pojedyncza opcjonalna kolumna B1");
                            }
                            
                        }
                        // The list gets the new element at its end whatever its XML position, so
                        // list order can differ from document order.
                        list.Add(opcionalElem);
                    }
                }
            }
        }

        /// <summary>
        /// Metoda dodaje wartości elementów kwotowych aktualnego wiersza do listy.
        /// Kwotami są elementy wymienione w parametrach widoku jako ValueElements
        /// </summary>
        /// <param name="xElem">XML c# element from children</param>
        /// <param name="ie">XSD InstanceElement</param>
        /// <param name="canRecur">Flag which tell if iteration can be recursive</param>
        /// <returns><![CDATA[ List<XElement>]]> - list of values elements</returns>
        private List<XElement> GetValueElements(XElement xElem, InstanceElement ie, bool canRecur = false)
        {
            List<XElement> list = new List<XElement>();
            // With no ValueElements configured, the list is empty and no KwotaB1 is added.
            if (!currMainElement.ViewParams.ValueElements.Any()) return list;

            foreach (var childElement in xElem.Elements())
            {
                if (currMainElement.ViewParams.ValueElements.Contains(childElement.Name.LocalName))
                {
                    list.Add(childElement);
                }
                else if (canRecur)
                {
                    // Descends only while nothing has been found yet, and only one level deep,
                    // because the recursive call uses the default canRecur false. The recursive
                    // call runs its own KwotaB1 completion on the child.
                    if (list.Count == 0)
                    {
                        list.AddRange(GetValueElements(childElement, ie));
                    }
                }
            }
            
            // Runs after collection, so the KwotaB1 check sees every element already found.
            AddOptional_KwotaB1(xElem, list, ie);
            
            return list;
        }

        /// <summary>
        /// Pobiera ścieżkę do elementu konfiguracyjnego
        /// przycina nieportrzebne fragmenty ścieżki xml i dodaje określone jako root w pliku konfiguracyjnym
        /// </summary>
        /// <param name="xPath">Ścieżka do elementu kontrolki xml</param>
        /// <param name="mainElementName">Nazwa czynnika do rozpoznania tak by przycinać ścieżkę</param>
        /// <return>link do kontrolki konfiguracyjnej</return>
        private static string GetFormulaConfigXPath(string xPath, string mainElementName, string redirectElement = null)
        {
            // Example: "/Root/Bilans/Aktywa/A" with mainElementName "Bilans" gives "/Bilans/" +
            // DATA_SECTION + "/Aktywa/A". With a redirect element, that name replaces "Bilans".
            var items = xPath.Split('/');
            int findIndexOfSeg = -1;
            if (!string.IsNullOrEmpty(mainElementName))
            {
                // Contains matches the first segment holding the name as a substring, not only an
                // exact segment.
                findIndexOfSeg = Array.FindIndex(items, item => item.Contains(mainElementName));
            }

            // An empty mainElementName or no matching segment gives an empty path.
            if (findIndexOfSeg < 0) return string.Empty;

            var elem = items[findIndexOfSeg];
            if (!string.IsNullOrEmpty(redirectElement)) elem = redirectElement;

            return "/" + elem + "/"
                + DATA_SECTION + "/"
                + string.Join("/", items.Skip(findIndexOfSeg + 1));
        }

        private string GetFormulaFromConfig(string elementXPath,
            IXMLConfigRepository xmlConfig,
            IXMLConfigRepository xsdConfig,
            string mainElementName,
            string redirectionElementName,
            JPK_SF_CreationParameters creationParams,
            IJPK_SFEditorWorkContext workContext)
        {
            // Konfiguracja dla dokumentu
            var formula = GetFormulaFromConfig(elementXPath, xmlConfig, mainElementName);
            
            // jeżeli nie ma dedykowanej konfiguracji dla konkretnego dokumentu
            // wczytujemy konfigurację z pliku standardowego
            if (formula == null && creationParams.UseStandardFormulas)
            {
                formula = GetFormulaFromConfig(elementXPath.RemoveIndexesFromXPath(), xsdConfig, mainElementName, redirectionElementName);
            }

            // Sprawdzamy czy mamy pobrać dane firmy, w przeciwnym wypadku czyścimy formułę
            if (formula != null 
                && workContext.FetchingFKDataAllowed
                && formula.StartsWith("FK.FIRMA")
                && !creationParams.UseCompanyData)
            {
                return null;
            }
            
            if (formula != null 
                && workContext.FetchingFKDataAllowed
                && formula.StartsWith("FK.POZ.BIL") 
                && string.IsNullOrWhiteSpace(creationParams.BilansSchema))
            {
                return null;
            }   
            
            if (formula != null 
                && workContext.FetchingFKDataAllowed
                && formula.StartsWith("FK.POZ.RZiS") 
                && string.IsNullOrWhiteSpace(creationParams.RZiSSchema))
            {
                return null;
            } 
            
            // Formulas are normalized to start with "=": "FK.X" becomes "=FK.X". Null and empty
            // results pass through unchanged.
            if (!string.IsNullOrEmpty(formula) && !formula.StartsWith("="))
            {
                formula = "=" + formula;
            }

            return formula;
        }

        private static string GetFormulaFromConfig(string xPath,
            IXMLConfigRepository config,
            string mainElementName, 
            string redirectElement = null)
        {
            var cfgXPath = GetFormulaConfigXPath(xPath, mainElementName, redirectElement);

            var root = config.GetElement(cfgXPath);
            // Returns null when the element or its formula attribute is absent, which lets the
            // caller fall back to the standard configuration.
            if (root != null && root.HasAttributes && root.Attribute(FORMULA_ATTR) != null)
            {
                return root.Attribute(FORMULA_ATTR).Value;
            }

            return null;
        }
        
        /// <summary>
        /// Gets or sets command of create new XML file.
        /// </summary>
        public ICommand NewXMLCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of open XML file.
        /// </summary>
        public ICommand OpenXMLCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of reload XML file.
        /// </summary>
        public ICommand ReloadXMLCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of save XML file.
        /// </summary>
        public ICommand SaveXMLCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of convert XML file and save.
        /// </summary>
        public ICommand ConvertAndSaveXMLCommand { get; private set; }

        /// <summary>
        /// Gets or sets validation with xsd command
        /// </summary>
        public ICommand ValidateWithXsdCommand { get; protected set; }

        /// <summary>
        /// Gets or sets command of show xml properties.
        /// </summary>
        public ICommand ShowXMLPropertiesCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of add basic details row.
        /// </summary>
        public ICommand AddBasicDetailsRowCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of add user details row.
        /// </summary>
        public ICommand AddUserDetailsRowCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of add other details row.
        /// </summary>
        public ICommand AddOtherDetailsRowCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of add occur row.
        /// </summary>
        public ICommand AddOccurRowCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of delete details row.
        /// </summary>
        public ICommand DeleteDetailsRowCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of show print options.
        /// </summary>
        public ICommand ShowPrintOptionsCommand { get; private set; }

        /// <summary>
        /// Gets or sets print preview command.
        /// </summary>
        public ICommand PrintPreviewCommand { get; private set; }

        /// <summary>
        /// Gets or sets print command.
        /// </summary>
        public ICommand PrintCommand { get; private set; }

        /// <summary>
        /// Gets or sets import XML command.
        /// </summary>
        public ICommand ImportXMLCommand { get; private set; }

        /// <summary>
        /// Gets or sets import CSV command.
        /// </summary>
        public ICommand ImportCSVCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of add attachment.
        /// </summary>
        public ICommand AddAttachmentsCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of show attachment.
        /// </summary>
        public ICommand ShowAttachmentCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of delete attachment.
        /// </summary>
        public ICommand DeleteAttachmentCommand { get; private set; }

        /// <summary>
        /// Gets or sets choice selector changed command.
        /// </summary>
        public ICommand ChoiceSelectorChangedCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of add field.
        /// </summary>
        public ICommand FieldAddCommand { get; private set; }
        
        /// <summary>
        /// Gets or sets command of show field.
        /// </summary>
        public ICommand FieldShowCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of delete field.
        /// </summary>
        public ICommand FieldDeleteCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of export to excel file.
        /// </summary>
        public ICommand ExportToExcelCommand { get; private set; }

        /// <summary>
        /// Gets or sets command of calculation full.
        /// </summary>
        public ICommand CalculateFullCommand { get; private set; }

        private void CreateCommands()
        {
            NewXMLCommand = new DelegateCommand(NewXMLCommandExecuted, CanExecuteNewXMLCommand);
            OpenXMLCommand = new DelegateCommand(OpenXMLCommandExecuted, CanExecuteOpenXMLCommand);
            ReloadXMLCommand = new DelegateCommand(ReloadXMLCommandExecuted, CanExecuteReloadXMLCommand);
            SaveXMLCommand = new DelegateCommand(SaveXMLCommandExecuted, CanExecuteSaveXMLCommand);
            // Commands given a constant true predicate are always enabled; their Executed handlers
            // must cope with any state.
            ConvertAndSaveXMLCommand = new DelegateCommand(ConvertAndSaveXMLCommandExecuted, () => true);
            ValidateWithXsdCommand = 
                new DelegateCommand(() =>
                {
                    // The validation command passes the XSD validation implementation and the
                    // progress message to the shared executor.
                    ValidateWithXsdCommandExecuted(
                        _ValidationWithXsdImplementation, 
                        "Trwa sprawdzenie poprawności e-Sprawozdania");
                }, CanExecuteValidateWithXsdCommand);
                
            ShowXMLPropertiesCommand = new DelegateCommand(ShowXMLPropertiesCommandExecuted, CanExecuteShowXMLPropertiesCommand);
            AddBasicDetailsRowCommand = new DelegateCommand<Cell>(AddBasicDetailsRowCommandExecuted, (Cell Cell) => true);
            AddUserDetailsRowCommand = new DelegateCommand<Cell>(AddUserDetailsRowCommandExecuted, (Cell Cell) => true);
            AddOtherDetailsRowCommand = new DelegateCommand<Cell>(AddOtherDetailsRowCommandExecuted, (Cell Cell) => true);
            AddOccurRowCommand = new DelegateCommand<Cell>(AddOccurRowCommandExecuted, (Cell Cell) => true);
            DeleteDetailsRowCommand = new DelegateCommand<Cell>(DeleteDetailsRowCommandExecuted, CanDeleteDetailsRowCommand);
            ShowPrintOptionsCommand = new DelegateCommand(ShowPrintOptionsCommandExecuted, CanExecuteShowPrintOptionsCommand);
            PrintPreviewCommand = new DelegateCommand(PrintPreviewCommandExecuted, CanExecutePrintPreviewCommand);
            PrintCommand = new DelegateCommand(PrintCommandExecuted, CanExecutePrintCommand);
            ImportXMLCommand = new DelegateCommand(ImportXMLCommandExecuted, CanExecuteImportXMLCommand);
            ImportCSVCommand = new DelegateCommand<object>(ImportCSVCommandExecuted, CanExecuteImportCSVCommand);
            AddAttachmentsCommand = new DelegateCommand<IWorkbook>(AddAttachmentsCommandExecuted, CanAddAttachmentsCommand);
            ShowAttachmentCommand = new DelegateCommand<Cell>(ShowAttachmentCommandExecuted, (Cell Cell) => true);
            DeleteAttachmentCommand = new DelegateCommand<Cell>(DeleteAttachmentCommandExecuted, (Cell Cell) => true);
            ChoiceSelectorChangedCommand = new DelegateCommand<object>(ChoiceSelectorChangedCommandExecuted, CanExecuteChoiceSelectorChangedCommand);
            FieldAddCommand = new DelegateCommand<Cell>(FieldAddCommandExecuted, (Cell Cell) => true);
            FieldShowCommand = new DelegateCommand<Cell>(FieldShowCommandExecuted, (Cell Cell) => true);
            FieldDeleteCommand = new DelegateCommand<Cell>(FieldDeleteCommandExecuted, (Cell Cell) => true);
            ExportToExcelCommand = new DelegateCommand<object>(ExportToExcelCommandExecuted, CanExecuteExportToExcelCommand);
            CalculateFullCommand = new DelegateCommand<object>(CalculateFullCommandExecuted, CanExecuteCalculateCommand);
        }

#region Error handling
        /// <summary>
        /// Obsługa wyjątków w procedurach modelu widoku JPK_SF_EditorViewModel
        /// </summary>
        public event EventHandler<System.IO.ErrorEventArgs> Error;

        /// <summary>
        /// Zgłasza wyjątek
        /// </summary>
        /// <param name="ex">Wyjątek, który należy zgłosić</param>
        protected void HandleException(Exception ex)
        {
            // Without a subscriber the exception is not reported anywhere.
            if (this.Error != null)
            {
                this.Error(this, new System.IO.ErrorEventArgs(ex));
            }
        }
#endregion Error handling

#region Messages handling

        /// <summary>
        /// Obsługa wiadomości do użytkownika
        /// </summary>
        public event EventHandler<UserMessageEventArgs> UserMessage;

        /// <summary>
        /// Wysyła wiadomość do użytkownika
        /// </summary>
        /// <param name="um">Wiadomość do wysłania</param>
        /// <returns>Odpowiedź użytkownika</returns>
        protected UserResponse SendMessageToUser(UserMessage um)
        {
            if (this.UserMessage != null)
            {
                UserMessageEventArgs ea = new UserMessageEventArgs(um);
                this.UserMessage(this, ea);
                // A subscriber answers by setting UserResponse on the event arguments, and the
                // value is read after all handlers have run.
                return ea.UserResponse;
            }
            else
            {
                // With no subscriber the caller gets UserResponse.None and must treat it as no
                // answer.
                return UserResponse.None;
            }
        }
#endregion Messages handling

    }
}
