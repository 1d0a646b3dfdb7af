/*
 * Walks a tree of schema instance nodes recursively and turns each element found in the loaded XML
 * document into content for the current main element. Depending on configuration, an element
 * becomes a row in its DataTable with a matching XElemRow, a value on its parent's row, a
 * presentation field, an attachment, or an alternative in a choice list. AddRowForElement expands
 * repeated nodes by calling itself once per occurrence position, then recurses into children with
 * the row it just made as their parent. It reads and writes shared state: currMainElement (XRows,
 * Table, Cells, ChoiceParents, Attachments), the sequenceElement field, xmlDoc and nsmgr. The
 * returned pair says whether anything was added under the call and at which row index the next
 * inserted row belongs.
 */
using DevExpress.Spreadsheet;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    public partial class JPK_SF_EditorViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Builds content for one instance node ig and, recursively, for its children, and returns
        /// (added, next rowIndex). multiPosition 0 means a repeated node has not been split into
        /// occurrences yet; 1 and up is the occurrence being built. rowIndex 0 appends rows at the
        /// end, and a positive value inserts them at that index. isNewRowAdded switches several
        /// branches below to picking up or blanking a node instead of only reading existing data.
        /// cell is the spreadsheet cell whose in-place editor is adjusted after an insert.
        /// </summary>
        ValueTuple<bool, int> AddRowForElement(XElemRow parentRow, InstanceGroup ig, int level,
            IXMLConfigRepository xmlConfig, IXMLConfigRepository xsdConfig, string redirectionElementName,
            int multiPosition = 0, int rowIndex = 0, bool isNewRowAdded = false, Cell cell = null)
        {
            // ie is null when ig is a grouping node rather than an element. Such a node creates
            // nothing itself and only hands control to its children in the loop at the end.
            var ie = ig as InstanceElement;

            // A node deeper than the configured maximum level is cut off together with its whole
            // subtree, because the child loop at the end is never reached.
            if (level > currMainElement.ViewParams.MaxElementLevel)
            {
                return (false, rowIndex);
            }

            // result gathers whether this call or any descendant added something. The child loop
            // ORs into it, and the caller uses it to stop expanding occurrences.
            var result = false;

            // A repeated group that is not a choice starts a new shared sequenceElement. The first
            // grid row built under it later fixes its XPath, and every row under it records that
            // XPath.
            if (ig.MaxOccurs > 1 && ie == null && !ig.IsChoice)
            {
                sequenceElement = new SequenceElement(ig);
            }

            // On the first visit of a repeated node the method calls itself for positions 1 up to
            // MaxOccurs - 1 and stops at the first position that adds nothing. Example: MaxOccurs
            // 3 gives calls with multiPosition 1 and 2. If position 2 adds nothing, the loop ends
            // and the rowIndex from position 1 is returned.
            if (ig.MaxOccurs > 1 && multiPosition == 0)
            {
                // dodanie określonej liczby wystąpień elementu na podstawie schematu
                for (var i = 1; i < ig.MaxOccurs; i++)
                {
                    // Each occurrence starts from the rowIndex left by the previous one.
                    // isNewRowAdded and cell are not passed, so the occurrences run with false and
                    // null for them.
                    var isAdded = AddRowForElement(
                    parentRow, ig, level, xmlConfig, xsdConfig, redirectionElementName, i, rowIndex);

                    if (!isAdded.Item1)
                    {
                        // Clearing the shared sequence stops later siblings from attaching their
                        // rows to this group's sequence after its occurrences run out.
                        sequenceElement = null;
                        break;
                    }

                    result = true;
                    rowIndex = isAdded.Item2;

                    // Guards unbounded elements against runaway expansion. Once the 101st
                    // occurrence has been added, the call throws instead of continuing.
                    if (i > 100)
                    {
                        throw new Exception("Błąd obsługi elementów wielokrotnych");
                    }
                };

                // The repeated node is fully handled by the occurrence calls, so at position 0
                // nothing else is built and its children are not visited here.
                return (result, rowIndex);
            }


            // xRow stays null unless this element gets an XElemRow. In that case the child loop
            // falls back to parentRow as the parent of the children.
            XElemRow xRow = null;

            if (ie is not null) // ig to jedna z odpowiedzi
            {
                // The XPath used for most document lookups in this branch is derived from the
                // parent row and the occurrence position. The plain schema ie.XPath is used only
                // in a few choice branches below.
                var xPath = this.GetIndexedXPath(currMainElement, parentRow, ie.XPath, multiPosition);

                // A skipped element returns before the child loop, so its descendants get no rows
                // either.
                if (currMainElement.ViewParams.ElementsToSkip.Any(s => ie.SchemaElement.Name.Equals(s)))
                {
                    return (false, rowIndex);
                }

                // Attachments go into their own collection and never produce grid rows. Every path
                // inside this block that matches returns before the child loop.
                if (currMainElement.Attachments != null)
                {
                    // When a specific attachment element is configured, each matching node becomes
                    // one attachment. SingleOrDefault throws if the XPath matches more than one
                    // node; no match returns false.
                    if (ie.SchemaElement.Name.Equals(currMainElement.ViewParams.Attachments.XmlElement))
                    {
                        var subelement = xmlDoc.XPathSelectElements(xPath, nsmgr).SingleOrDefault();

                        if (subelement == null)
                        {
                            return (false, rowIndex);
                        }

                        currMainElement.Attachments.Add(subelement, this.AttachmentsXElemRows(currMainElement));

                        return (true, rowIndex);
                    }
                    else if (string.IsNullOrEmpty(currMainElement.ViewParams.Attachments.XmlElement) && currMainElement.Attachments.IsItem(xPath))
                    {
                        // Without a configured attachment element, the attachments container is
                        // recognised by its path and its items are loaded as a whole.
                        var attachements = xmlDoc.XPathSelectElements(xPath, nsmgr).SingleOrDefault();

                        if (attachements == null)
                        {
                            return (false, rowIndex);
                        }

                        // Items are loaded only into an empty collection, so visiting the same
                        // path again does not duplicate them. true is returned in both cases.
                        if (currMainElement.Attachments.IsEmpty)
                        {
                            currMainElement.Attachments.AddAll(attachements, AttachmentsXElemRows(currMainElement));
                        }

                        return (true, rowIndex);
                    }
                }

                // isContent stays true only for elements that are not form fields, pass-through
                // elements or value containers. Only those elements reach the grid-row code below.
                bool isContent = true;

                // A presentation field matches either by element name or by the end of the schema
                // XPath. field and fieldContent are looked up separately; when both match, field
                // takes precedence.
                var field = currMainElement.ViewPresentationParams.Fields.Where(x => !string.IsNullOrEmpty(x.XmlElement) &&
                                (ie.SchemaElement.Name.Equals(x.XmlElement) || ie.XPath.EndsWith(x.XmlElement))).FirstOrDefault();

                var fieldContent = currMainElement.ViewPresentationParams.Fields.Where(x => !string.IsNullOrEmpty(x.XmlContentElement) &&
                                (ie.SchemaElement.Name.Equals(x.XmlContentElement) || ie.XPath.EndsWith(x.XmlContentElement))).FirstOrDefault();

                // A form field gets an XElemRow in XRows but no DataRow, so it does not appear in
                // the grid table. Its value, which is null when the node is missing, goes to the
                // field instead. The row itself is handed to SetValue only when the field has an
                // editor.
                if (field != null || fieldContent is not null)
                {
                    // SingleOrDefault throws if the indexed XPath matches more than one node.
                    var subelement = xmlDoc.XPathSelectElements(xPath, nsmgr).SingleOrDefault();
                    var name = string.IsNullOrEmpty(ie.Documentation) ? ie.QualifiedName.Name : ie.Documentation;
                   

                    xRow = new XElemRow()
                    {
                        Parent = parentRow,
                        InstElem = ie,
                        XElem = subelement,
                        XPath = xPath,
                        Level = level,
                        Name = name
                    };

                    currMainElement.XRows.Add(xRow);

                    if (field is not null)
                        
                        field.SetValue(name , subelement?.Value, field.HasEditor() ? xRow : null);
                    else
                        
                        fieldContent.SetContent(subelement?.Value, xRow);

                    isContent = false;
                }
                else if (currMainElement.ViewParams.ElementsToPass.Any(s => ie.SchemaElement.Name.Equals(s))) {
                    // A pass-through element gets no row of its own. Its children are still
                    // processed by the loop at the end, with parentRow as their parent.
                    isContent = false;
                }
                else if (currMainElement.ViewParams.ValueContainers.Any(s => ie.SchemaElement.Name.Equals(s.Name)) && ie.NoOfChildren > 0)
                {
                    // A value container that has children gets no row. Its name is stored on the
                    // parent row, so value elements below it are written into prefixed columns of
                    // that row (see the ValueElements branch).
                    isContent = false;
                    parentRow.ValueContainer = ie.SchemaElement.Name;
                }

                if (isContent)
                {
                    // FirstOrDefault accepts several matches here, unlike the SingleOrDefault used
                    // for fields and attachments.
                    var xElemtRow = xmlDoc.XPathSelectElements(xPath, nsmgr).FirstOrDefault();

                    // When an occurrence after the first is being added and the indexed XPath
                    // finds nothing, the last child element of the parent row's node is taken as
                    // this element's node.
                    if (xElemtRow == null && (isNewRowAdded && multiPosition > 1))
                    {
                        // jeżeli element jest typu wieloelementowego i ma zostać dodany
                        // taka deklaracja występuje w przypadku XSD i dotyczy ona tzw. składni
                        // <xs:element minOccurs="0" maxOccurs="unbounded" name="KodFormularza">

                        if (parentRow != null)
                        {
                            var sourceElement = xmlDoc.XPathSelectElement(parentRow.XPath, nsmgr);
                            xElemtRow = sourceElement?.Elements().LastOrDefault();
                        }                     
                    }

                     // Without a main table no grid row is built and result stays false for this
                     // element. Only the child loop can still add content.
                     if(currMainElement.ViewPresentationParams.MainTable != null)
                    {
                        // choiceParent is set by the choice branches below. It is later passed to
                        // the name column and checked by the button logic; for ordinary elements
                        // it stays null.
                        ChoiceParent choiceParent = null;

                        // Additional elements are repeatable blocks built by
                        // AddRowForAdditionalElements. This branch always returns, so their
                        // children are never walked by the loop at the end.
                        if (currMainElement.ViewPresentationParams.MainTable.HasAdditionalElements && currMainElement.ViewParams.AdditionalElements.Any(x =>
                            ie.SchemaElement.Name.Equals(x.Name)))
                        {
                            // It is row of special elements that could occur more that one time e.g. Recepta
                            if (parentRow != null && currMainElement.Cells.Any(x => x.DataRow == parentRow.DataRow && !x.Column.Equals(currMainElement.ViewParams.NameOfNameColumn)))
                            {
                                // it has some cells with data
                                parentRow.AdditionalElementRootName = ie.SchemaElement.Name;
                                // The parent row is marked as the owner of the additional element
                                // only when it already has a cell other than the name column.
                                parentRow.AdditionalElementSchemaType = ie.SchemaElement.SchemaTypeName.Name;

                                // The buttons cell gets the template of the additional-element
                                // entry whose SchemaType equals the element's schema type name.
                                // When no entry matches, it gets the general AddButtonTemplate.
                                var additionalElement = currMainElement.ViewParams.AdditionalElements.Where(x =>
                                    x.SchemaType.Equals(parentRow.AdditionalElementSchemaType)).FirstOrDefault();

                                if (additionalElement != null)
                                {
                                     parentRow.DataRow[currMainElement.ViewParams.NameOfButtonsColumn] = additionalElement.AddButtonTemplate;
                                }
                                else
                                {
                                    parentRow.DataRow[currMainElement.ViewParams.NameOfButtonsColumn] = currMainElement.ViewParams.AddButtonTemplate;
                                }                                    
                            }

                            if (xElemtRow != null)
                            {
                                // Rows are built only when the node exists and its schema type has
                                // a configured entry. The entry's Type is passed on, and the
                                // result of that call is returned as it is.
                                var additionalElementParam = currMainElement.ViewParams.AdditionalElements.Where(x =>
                                    ie.SchemaElement.SchemaTypeName.Name.Equals(x.SchemaType)).FirstOrDefault();

                                if (additionalElementParam != null)
                                {
                                   return (AddRowForAdditionalElements(parentRow, ie, xElemtRow, level, additionalElementParam.Type, multiPosition), rowIndex);                                   
                                }
                            }

                            // Missing data or an unconfigured type ends here with false and no
                            // rows.
                            return (false, rowIndex);
                        }
                        else
                        {
                            // jeżeli element jest typu wieloelementowego i ma być wymagany i odpowiedz jest wymagana
                            // w praktyce sa to 2 układy elementu KodFormularza,
                            // 1) w sposób możliwy do wprowadzenia z ręki:
                            //	<xs:choice>
                            //    <xs:sequence>
                            //          <xs:element name="KodFormularza" maxOccurs="2" minOccurs="1" />
                            //      </xs:sequence>
                            //   <xs:sequence>
                            //          <xs:element name="KodFormularza" maxOccurs="2" minOccurs="1" />
                            //   </xs:sequence>
                            //	</xs:choice>
                            // 2) programowo kiedy chcemy wstawić dwie wartości
                            // 	<xs:element minOccurs="0" maxOccurs="unbounded" name="KodFormularza">

                            if ((ig.MaxOccurs.Equals(1) && ie.SchemaElement.Parent != null) && ie.SchemaElement.Parent is XmlSchemaChoice)
                            {
                                // This case covers an element with MaxOccurs 1 that is a direct
                                // alternative of an xs:choice. A ChoiceParent is kept per parent
                                // path and occurrence position, so each occurrence has its own
                                // list of alternatives.
                                if (isNewRowAdded)
                                {
                                    // jeżeli to nowa lista wyboru, może już istnieć poprzedni wybór
                                    var previousChoiceParent = currMainElement.ChoiceParents.Where(x => parentRow.XPath.Equals(x.Path)).FirstOrDefault();

                                    // previousChoiceParent is the first choice list under the same
                                    // parent path at any position. choiceParent is the list for
                                    // this exact path and position, and it is created on first
                                    // use.
                                    choiceParent = currMainElement.ChoiceParents.Where(x => parentRow.XPath.Equals(x.Path) && x.MultiPosition.Equals(multiPosition)).FirstOrDefault();

                                    // When the list for this position already exists but has no
                                    // alternatives yet, the found node is dropped. The alternative
                                    // added next then starts neither loaded nor selected.
                                    if (choiceParent == null)
                                    {
                                        choiceParent = new ChoiceParent()
                                        {
                                            MultiPosition = multiPosition,
                                            Path = parentRow.XPath,
                                        };

                                        currMainElement.ChoiceParents.Add(choiceParent);
                                    }
                                    else if (choiceParent.ChoiceElements.Count == 0)
                                    {
                                        // nie wyklucza sie wzajemnie
                                        xElemtRow = null;
                                    }

                                    // For an occurrence after the first that still has no node,
                                    // the node at the plain schema XPath is reused and its value
                                    // is blanked, so the new occurrence starts empty.
                                    if (multiPosition > 1 && xElemtRow == null)
                                    {
                                        var newXElement = xmlDoc.XPathSelectElement(ie.XPath, nsmgr);

                                        newXElement.Value = string.Empty;
                                        xElemtRow = newXElement;
                                    }

                                    // Each InstanceElement is listed at most once per
                                    // ChoiceParent. Loaded and Selected both reflect whether a
                                    // node was found, and ie.Parent is flagged as a choice group.
                                    if (!choiceParent.ChoiceElements.Any(x => x.InstElem == ie))
                                    {
                                        var choiceElem = new ChoiceElement()
                                        {
                                            InstElem = ie,
                                            Loaded = xElemtRow != null,          // gdy nie istnieją elementy podrzędne - dodaje się pusty
                                            Selected = xElemtRow != null         // Określa, czy element został rzeczywiście załadowany
                                        };

                                        // The formula is looked up from the XML and XSD
                                        // configuration for the indexed XPath. The lookup also
                                        // uses the main element name, the redirection name, the
                                        // document's creation parameters and workContext.
                                        choiceElem.Formula = this.GetFormulaFromConfig(xPath, xmlConfig, xsdConfig, currMainElement.Name, redirectionElementName, this.documentContext.CreationParameters, workContext);
                                        choiceParent.ChoiceElements.Add(choiceElem);

                                        // Gdy nie istnieją elementy podrzędne - co najmniej druga opcja jest widoczna
                                        ie.Parent.IsChoice = true;
                                    }

                                    // Alternatives already known under the same parent path are
                                    // copied into the new list as clones, unselected and flagged
                                    // as sequence elements, so the new occurrence offers the same
                                    // choices. They are matched by Name, so an alternative already
                                    // present is not added a second time.
                                    if (previousChoiceParent != null)
                                    {
                                        // Jeżeli to nowa lista wyboru, może już istnieć poprzedni wybór
                                        foreach (var choiceRow in previousChoiceParent.ChoiceElements)
                                        {
                                            if (!choiceParent.ChoiceElements.Any(x => x.Name == choiceRow.Name))
                                            {
                                                var currChoiceElement3 = choiceRow.InstElem.Clone(0);

                                                var choiceElem3 = new ChoiceElement()
                                                {
                                                    InstElem = currChoiceElement3,
                                                    Loaded = xElemtRow != null, // gdy nie istnieją element podrzędne - dodaje sie pusty
                                                    Selected = false            // Określa, czy element został rzeczywiście załadowany
                                                };

                                                // dodaj element z wyborów jako nie załadowany
                                                choiceParent.ChoiceElements.Add(choiceElem3);

                                                choiceElem3.IsSequenceElement = true;

                                                // Rozlinkuj element z obecnym nodem
                                                // Dane nadal pozostają na miejscu w pole widzenia programu
                                                // a tymczasem w pamięci programu struktura kontroli choice jest 
                                                // przebudowywana
                                                choiceRow.InstElem.Parent.Child = null;
                                            }
                                        }
                                    }
                                }
                                else if (multiPosition < 2)  // Choice
                                {
                                    // This branch loads existing data at position 0 or 1. Only
                                    // simple-typed alternatives under a parent row are registered;
                                    // any other alternative falls through with the node found at
                                    // the indexed XPath.
                                    if (parentRow != null && ie.SchemaElement.ElementSchemaType is XmlSchemaSimpleType)
                                    {
                                        choiceParent = currMainElement.ChoiceParents.Where(x => parentRow.XPath.Equals(x.Path) && x.MultiPosition.Equals(multiPosition)).FirstOrDefault();

                                        if (choiceParent == null)
                                        {
                                            choiceParent = new ChoiceParent()
                                            {
                                                MultiPosition = multiPosition,
                                                Path = parentRow.XPath,
                                            };

                                            currMainElement.ChoiceParents.Add(choiceParent);
                                        }

                                        // parent lists the sibling elements of the found node, the
                                        // node itself included. It is null when no node was found.
                                        var parent = xElemtRow?.Parent?.Elements().ToList();
                                        var multiPositionLoaded =  false;

                                        // At a positive position, an alternative counts as
                                        // selected only when the sibling at index multiPosition -
                                        // 1 has this element's name. At position 0, selected
                                        // simply means the node exists. Example: at position 1
                                        // with siblings [A, B], A is selected and B is not.
                                        if (multiPosition > 0 && xElemtRow != null && parent != null && parent.Any())
                                        {
                                            multiPositionLoaded = parent[multiPosition-1]?.Name.LocalName == ie.SchemaElement.Name;
                                        }
                                        else
                                        {
                                            multiPositionLoaded = xElemtRow != null;
                                        }

                                        var choiceElem = new ChoiceElement()
                                        {
                                            InstElem = ie,
                                            Loaded = xElemtRow != null,          // gdy nie istnieją elementy podrzędne - dodaje się pusty
                                            Selected = multiPositionLoaded       // Określa, czy element został rzeczywiście załadowany, ostatni jest właściwy
                                        };

                                        choiceElem.Formula = this.GetFormulaFromConfig(xPath, xmlConfig, xsdConfig, currMainElement.Name, redirectionElementName, this.documentContext.CreationParameters, workContext);
                                        choiceParent.ChoiceElements.Add(choiceElem);

                                        // Gdy nie istnieją elementy podrzędne - co najmniej druga opcja jest widoczna
                                        ie.Parent.IsChoice = true;

                                        // At a positive position, if the sibling at multiPosition
                                        // - 1 is not the found node, the alternative stays listed
                                        // but gets no row. xElemtRow is cleared, so the method
                                        // returns false further down.
                                        if (multiPosition > 0)
                                        {
                                            if (parent != null && parent[multiPosition - 1] != xElemtRow)
                                            {
                                                choiceParent = null;
                                                xElemtRow = null;
                                            }
                                        }
                                    }
                                }
                                else if (multiPosition >= 2)  // Choice
                                {
                                    // Positions from 2 upward read the siblings of the node at the
                                    // plain schema XPath. A position past the number of siblings
                                    // returns false for this alternative. Example: three siblings
                                    // allow positions 1 to 3, and position 4 adds nothing.
                                    if (parentRow != null && ie.SchemaElement.ElementSchemaType is XmlSchemaSimpleType)
                                    {
                                        var singleXelemtRow = xmlDoc.XPathSelectElement(ie.XPath, nsmgr);
                                        var parent = singleXelemtRow?.Parent?.Elements().ToList();

                                        if(singleXelemtRow != null && multiPosition > parent?.Count())
                                        {
                                            return (false, rowIndex);
                                        }

                                        // With more than one sibling, a ChoiceParent is kept per
                                        // position. The node for this alternative is the sibling
                                        // at index multiPosition - 1 when its name matches,
                                        // otherwise no node. Example: siblings [A, B, A] at
                                        // position 3 give A a node and leave B unloaded. With one
                                        // sibling or none, nothing is registered and the node from
                                        // the indexed XPath is kept.
                                        if (singleXelemtRow != null && parent != null && parent.Count() > 1)
                                        {
                                            choiceParent = currMainElement.ChoiceParents.Where(x => parentRow.XPath.Equals(x.Path) && x.MultiPosition.Equals(multiPosition)).FirstOrDefault();

                                            if (choiceParent == null)
                                            {
                                                choiceParent = new ChoiceParent()
                                                {
                                                    MultiPosition = multiPosition,
                                                    Path = parentRow.XPath,
                                                };

                                                currMainElement.ChoiceParents.Add(choiceParent);
                                                xElemtRow = singleXelemtRow;
                                            }
                                            else if (choiceParent.ChoiceElements.Count == 0)
                                            {
                                                // nie wyklucza sie wzajemnie
                                                xElemtRow = null;
                                            }

                                            var equals = parent[multiPosition - 1]?.Name.LocalName == ie.SchemaElement.Name;

                                            if (equals)
                                                xElemtRow = parent[multiPosition - 1];
                                            else
                                                xElemtRow = null;

                                            var choiceElem2 = new ChoiceElement()
                                            {
                                                InstElem = ie,
                                                Loaded = xElemtRow != null,     // gdy nie istnieją elementy podrzędne - dodaje się pusty
                                                Selected = equals               // Określa, czy element został rzeczywiście załadowany, ostatni jest właściwy
                                            };

                                            choiceElem2.Formula = this.GetFormulaFromConfig(xPath, xmlConfig, xsdConfig, currMainElement.Name, redirectionElementName, this.documentContext.CreationParameters, workContext);
                                            choiceParent.ChoiceElements.Add(choiceElem2);

                                            // Gdy istnieją elementy podrzędne - co najmniej druga opcja jest widoczna
                                            ie.Parent.IsChoice = true;
                                        }
                                    }
                                }
                            }
                            else if (ie.Parent?.Parent?.IsChoice == true && ie.SchemaElement.Parent?.Parent is XmlSchemaChoice &&
                                     ie.SchemaElement.Parent is XmlSchemaSequence && ((XmlSchemaSequence)(ie.SchemaElement.Parent)).Annotation != null)
                            {
                                // pole sequence należące do choice
                                // Tylko sekwencja elementów w XSD jest obsługiwana
                                if (isNewRowAdded)
                                {
                                    // This case covers an element inside an annotated xs:sequence
                                    // that is itself an alternative of a choice. When a new
                                    // occurrence is added, the sequence elements recorded on the
                                    // ChoiceParent for this path are cloned into a fresh
                                    // ChoiceParent. The code expects such a ChoiceParent to exist
                                    // already, because its ChoiceSequenceElements are iterated
                                    // directly.
                                    var sequenceChoiceParent = currMainElement.ChoiceParents.FirstOrDefault(x => parentRow.XPath.Equals(x.Path) && x.IsContainSequenceElements);

                                    var newChoiceParent = new ChoiceParent()
                                    {
                                        MultiPosition = multiPosition,
                                        Path = parentRow.XPath,
                                    };

                                    // Obsługa "wyboru sekwencji"
                                    // tj. sekwencja elementów jest część wyboru / choice
                                    // więc są one dodane w ramach pozostałych wyborów
                                    foreach (var currSequenceElement in sequenceChoiceParent.ChoiceSequenceElements)
                                    {
                                        // If the indexed XPath finds no node, the row just before
                                        // rowIndex is used to locate its grid cell and row. The
                                        // node is then taken from the sequence element's own
                                        // schema XPath. This path needs rowIndex of at least 1 and
                                        // a recorded cell for that row.
                                        if (xElemtRow == null)
                                        {
                                            xElemtRow = xmlDoc.XPathSelectElements(xPath, nsmgr).FirstOrDefault();

                                            var xTempRow = currMainElement.XRows[rowIndex - 1];

                                            var currCell = currMainElement.Cells.FirstOrDefault(x => x.DataRow == xTempRow.DataRow);

                                            var currRowIndex = currMainElement.Table.Rows.IndexOf(((CellInfo)currCell.Cell.Tag).DataRow);

                                            var xChild = currMainElement.XRows.Where(x => x.DataRow == ((CellInfo)currCell.Cell.Tag).DataRow).FirstOrDefault();

                                            if (xElemtRow == null && xChild != null)
                                            {
                                                var xResultRow = this.GetTargetElement(xChild, currMainElement, currRowIndex, null);

                                                xElemtRow = this.xmlDoc.XPathSelectElements(currSequenceElement.InstElem.XPath, nsmgr).FirstOrDefault();
                                            }
                                        }

                                        // Every recorded sequence element goes into the new list
                                        // as a clone, marked loaded and selected whatever the
                                        // document contains.
                                        var currChoiceElement3 = currSequenceElement.InstElem.Clone(0);

                                        var choiceElem3 = new ChoiceElement()
                                        {
                                            InstElem = currChoiceElement3,
                                            Loaded = true,
                                            Selected = true // Określa, czy element został rzeczywiście załadowany
                                        };

                                        choiceElem3.IsSequenceElement = true;

                                        newChoiceParent.ChoiceElements.Add(choiceElem3);

                                        // Rozlinkuj element z obecnym nodem
                                        // Dane nadal pozostają na miejscu w pole widzenia programu
                                        // a tymczasem w pamięci programu struktura kontroli choice jest 
                                        // przebudowywana
                                        currSequenceElement.InstElem.Parent.Child = null;
                                    }

                                    // The node found for the new occurrence is blanked. The new
                                    // ChoiceParent is registered only after all clones have been
                                    // added to it.
                                    if (xElemtRow != null)
                                    {
                                        // wartość sekwencji powinna być "wyczyszczona" do wprowadzenia wartości
                                        xElemtRow.Value = string.Empty;
                                    }

                                    currMainElement.ChoiceParents.Add(newChoiceParent);

                                    // This lookup returns newChoiceParent itself. Because it
                                    // contains sequence elements, the delete button is later
                                    // suppressed for this row.
                                    choiceParent = currMainElement.ChoiceParents.FirstOrDefault(x => x == newChoiceParent);
                                    choiceParent.IsContainSequenceElements = true;
                                }
                                else
                                {
                                    // Nowa pozycja pod kontrolą choise
                                    // sprawd czy mamy gotowy zestaw do wyboru
                                    choiceParent = currMainElement.ChoiceParents.Where(x => parentRow.XPath.Equals(x.Path) && x.MultiPosition.Equals(multiPosition)).FirstOrDefault();

                                    // When loading, the ChoiceParent for this path and position
                                    // decides the case. If it already holds a selected sequence
                                    // element, this element starts a new ChoiceParent for the same
                                    // path and position and is also recorded in the old list's
                                    // ChoiceSequenceElements.
                                    if (choiceParent != null && choiceParent.IsContainSequenceElements &&
                                        choiceParent.ChoiceElements.Any(x => x.IsSequenceElement && x.Selected))
                                    {
                                        var newChoiceParent = new ChoiceParent()
                                        {
                                            MultiPosition = multiPosition,
                                            Path = parentRow.XPath,
                                        };

                                        // Rozlinkuj element z obecnym nodem
                                        // Dane nadal pozostają na miejscu w pole widzenia programu
                                        // a tymczasem w pamięci programu struktura kontroli choice jest 
                                        // przebudowywana
                                        ie.Child = null;

                                        var choiceElem = new ChoiceElement()
                                        {
                                            InstElem = ie,
                                            Loaded = xElemtRow != null, // gdy nie istnieją elementy podrzędne - dodaje się pusty
                                            Selected = xElemtRow != null // gdy nie istnieją elementy podrzędne - dodaje się pusty
                                        };

                                        choiceElem.Formula = this.GetFormulaFromConfig(xPath, xmlConfig, xsdConfig, currMainElement.Name, redirectionElementName, this.documentContext.CreationParameters, workContext);
                                        // wyszukaj sekwencje i dodaj ją do listy wyborów
                                        newChoiceParent.ChoiceElements.Add(choiceElem);
                                        // The same ChoiceElement object is now held by both lists.
                                        choiceParent.ChoiceSequenceElements.Add(choiceElem);

                                        newChoiceParent.IsContainSequenceElements = true;
                                        choiceElem.IsSequenceElement = true;
                                        currMainElement.ChoiceParents.Add(newChoiceParent);

                                        // From here on, choiceParent refers to the new list.
                                        choiceParent = currMainElement.ChoiceParents.FirstOrDefault(x => x == newChoiceParent);
                                        choiceParent.IsContainSequenceElements = true;
                                    }
                                    else if (choiceParent != null && choiceParent.ChoiceElements.Count == 1)
                                    {
                                        // to jest druga sekwencja choice stała, 
                                        // więc są one dodane w ramach pozostałych wyborów
                                        var choiceElem3 = new ChoiceElement()
                                        {
                                            InstElem = ie,
                                            Loaded = true,
                                            Selected = xElemtRow != null // gdy nie istnieją elementy podrzędne - dodaje się pusty
                                        };

                                        // A list that holds exactly one alternative receives this
                                        // element as its second one. The element is always marked
                                        // loaded, is selected only if a node exists, and the list
                                        // is flagged as containing sequence elements.
                                        choiceElem3.Formula = this.GetFormulaFromConfig(xPath, xmlConfig, xsdConfig, currMainElement.Name, redirectionElementName, this.documentContext.CreationParameters, workContext);
                                        choiceParent.ChoiceElements.Add(choiceElem3);
                                        choiceParent.IsContainSequenceElements = true;
                                        choiceElem3.IsSequenceElement = true;

                                        // typ choice z elementem typu sbyte bez sekwencji będzie obsłużony tylko dla jednego prefiksu
                                        choiceElem3.LoadByteElementOnLoaded = ie.SchemaElement.ElementSchemaType?.Datatype?.ValueType == typeof(sbyte);
                                    }
                                    else
                                    {
                                        // tj. sekwencja elementów jest NIE część wyboru / choice
                                        // wiec jego wartość zostanie uzupełniona przez program
                                        ie.Child = null;

                                        // In any other case the element is only recorded in the
                                        // ChoiceSequenceElements of the found list, not as a
                                        // choice alternative. This branch expects a ChoiceParent
                                        // for this path and position to exist.
                                        var choiceElem3 = new ChoiceElement()
                                        {
                                            InstElem = ie,
                                            Loaded = xElemtRow != null, // gdy nie istnieją elementy podrzędne - dodaje się pusty
                                            Selected = xElemtRow != null // gdy nie istnieją elementy podrzędne - dodaje się pusty
                                        };

                                        choiceElem3.Formula = this.GetFormulaFromConfig(xPath, xmlConfig, xsdConfig, currMainElement.Name, redirectionElementName, this.documentContext.CreationParameters, workContext);
                                        choiceParent.ChoiceSequenceElements.Add(choiceElem3);

                                        choiceParent.IsContainSequenceElements = true;
                                        choiceElem3.IsSequenceElement = true;
                                    }
                                }
                            }
                            else if (xmlGen.GenerateAllChoicesForElements.Any(x => x.Equals(ie?.Parent?.Parent?.Parent?.QualifiedName?.Name + "/" + ie?.Parent?.QualifiedName?.Name)) && ie.Parent.HasAvailableChoices && ie.SchemaElement.Parent is XmlSchemaSequence && ie.SchemaElement.Parent.Parent is XmlSchemaChoice && parentRow != null){

                                // This case covers choices listed in
                                // GenerateAllChoicesForElements, keyed by the name of ie's
                                // great-grandparent and the name of its parent joined with '/'.
                                // The first alternative seen for a path and position creates the
                                // list, flagged AreAllChoicesLoaded, and keeps its node. Every
                                // later alternative for the same list has its node cleared, so
                                // only the first can produce a row.
                                choiceParent = currMainElement.ChoiceParents.Where(x => parentRow.XPath.Equals(x.Path) && x.MultiPosition.Equals(multiPosition)).FirstOrDefault();
                                if (choiceParent == null)
                                {

                                    choiceParent = new ChoiceParent()
                                    {                                        
                                        MultiPosition = multiPosition,
                                        Path = parentRow?.XPath,
                                    };

                                    currMainElement.ChoiceParents.Add(choiceParent);
                                    choiceParent.AreAllChoicesLoaded = true;
                                }
                                else
                                {
                                    xElemtRow = null;
                                }

                                var choiceElem = new ChoiceElement()
                                {
                                    InstElem = ie,
                                    Loaded = xElemtRow != null,          // gdy nie istnieją elementy podrzędne - dodaje się pusty
                                    Selected = xElemtRow != null         // Określa, czy element został rzeczywiście załadowany
                                };

                                choiceElem.Formula = this.GetFormulaFromConfig(xPath, xmlConfig, xsdConfig, currMainElement.Name, redirectionElementName, this.documentContext.CreationParameters, workContext);
                                choiceParent.ChoiceElements.Add(choiceElem);

                                // Gdy nie istnieją elementy podrzędne - co najmniej druga opcja jest widoczna
                                ie.Parent.IsChoice = true;

                                // While a new occurrence is being added, an alternative without a
                                // node reports success but returns rowIndex - 1. No row was
                                // inserted, and the caller's child loop increments rowIndex before
                                // the next sibling once result is true, so that sibling is
                                // inserted at the same index.
                                if (isNewRowAdded && xElemtRow == null)
                                {
                                    return (true, rowIndex - 1);
                                }

                            }
                        }

                        // Every case that leaves no node ends here. The element adds nothing
                        // itself, and its children are not visited.
                        if (xElemtRow == null)
                        {
                            return (false, rowIndex);
                        }

                        // A value element gets no row of its own; its value becomes a column of
                        // the parent row, so parentRow must be set for this branch. The column is
                        // the element's local name, replaced by the container Alias if the element
                        // is itself a value container, or else prefixed with the parent's
                        // ValueContainer. Example: container A on the parent and element B give
                        // column AB.
                        if (this.currMainElement.ViewParams.ValueElements.Any(x => ie.SchemaElement.Name.Equals(x)))
                        {
                            var columnName = xElemtRow.Name.LocalName;

                            var valueContainer = currMainElement.ViewParams.ValueContainers.Where(s => columnName.Equals(s.Name)).FirstOrDefault();

                            if (valueContainer != null)
                            {
                                columnName = valueContainer.Alias;
                            }
                            else if (parentRow.ValueContainer != null)
                            {
                                columnName = parentRow.ValueContainer + columnName;
                            }

                            // The column type comes from the datatype of the node's value
                            // generator. The formula is looked up for the same indexed XPath.
                            var ColumnDataTyp = ResolveValueType(ig.ValueGenerator?.Datatype);
                            this.AddValueToRow(parentRow.DataRow, columnName, xElemtRow.Value, ColumnDataTyp, xPath,
                                this.GetFormulaFromConfig(xPath, xmlConfig, xsdConfig, currMainElement.Name,
                                    redirectionElementName, this.documentContext.CreationParameters, workContext));
                        }
                        else
                        {
                            // In every other case a new grid row is built. The schema position
                            // number is cleared when it equals the display name, so the same text
                            // is not shown twice.
                            var number = this.GetPositionNumberFromSchema(level, ie);

                            // The display name comes from the schema documentation if there is
                            // any. Otherwise it is a non-empty entry in
                            // CommonUINamesSingleElements for the qualified name, and failing that
                            // the qualified name itself.
                            string name;
                            if (!string.IsNullOrEmpty(ie.Documentation))
                            {
                                name = ie.Documentation;
                            }
                            else if (CommonUINamesSingleElements.TryGetValue(ie.QualifiedName.Name, out var fieldName) && !string.IsNullOrEmpty(fieldName))
                            {
                                name = fieldName;
                            }
                            else
                            {
                                name = ie.QualifiedName.Name;
                            }

                            if (string.Equals(number, name))
                                number = string.Empty; // number shouldn't be displayed

                            xRow = new XElemRow()
                            {
                                InstElem = ie,
                                XElem = xElemtRow,
                                XPath = xPath,
                                Level = level,
                                Number = number,
                                Name = name,
                            };

                            this.GetValueElements(xElemtRow, ie);

                            // Create new row and assign datatable values
                            var dRow = currMainElement.Table.NewRow();

                            // Numeric columns (int and double) are set to DBNull so that they
                            // start empty in the new row.
                            foreach (DataColumn column in currMainElement.Table.Columns)
                            {
                                if (column.DataType == typeof(int) || column.DataType == typeof(double))
                                {
                                    dRow[column] = DBNull.Value;
                                }
                            }

                            // number column
                            if (currMainElement?.ViewParams?.DoNotUseNumberWithName?.Any(x =>
                                    string.Equals(x, xRow.Name, StringComparison.OrdinalIgnoreCase)) == true)
                            {
                                // Names listed in DoNotUseNumberWithName, compared
                                // case-insensitively, show only the number in the name column. All
                                // other names show NumberWithName. choiceParent is passed along in
                                // both cases.
                                this.AddTextValueToRow(dRow, currMainElement.ViewParams.NameOfNameColumn, xRow.Number, null, true, typeof(string), null, choiceParent);
                            }
                            else
                            {
                                this.AddTextValueToRow(dRow, currMainElement.ViewParams.NameOfNameColumn, xRow.NumberWithName, null, true, typeof(string), null, choiceParent);
                            }

                            // Only leaf nodes get a value cell, and only when the table has the
                            // value column. The text goes through TryFixDecimalValue for the
                            // resolved type, and the node's IsFixed flag is passed along with it.
                            if (!xElemtRow.HasElements && currMainElement.Table.Columns.Contains(currMainElement.ViewParams.NameOfValueColumn))
                            {
                                var ColumnDataTyp = ResolveValueType(ig.ValueGenerator?.Datatype);
                                var value = TryFixDecimalValue(xElemtRow.Value, ColumnDataTyp);

                                this.AddTextValueToRow(dRow, currMainElement.ViewParams.NameOfValueColumn, value, xPath, ig.IsFixed, ColumnDataTyp,
                                                       this.GetFormulaFromConfig(xPath, xmlConfig, xsdConfig, currMainElement.Name, redirectionElementName, this.documentContext.CreationParameters, workContext));
                            }

                            // Aktualizuj wiersz
                            xRow.DataRow = dRow;
                            xRow.Parent = parentRow;

                            // Buttons are set only when no sequence is active or the active one
                            // has no XPath yet, which covers rows outside a repeated group and the
                            // first row of one. Occurrence 1 gets the add-occurrence button. Later
                            // occurrences get the delete button unless the choice list contains
                            // sequence elements. Position 0 gets no button.
                            if (sequenceElement is not { XPath: { } })
                            {
                                if (xRow.DataRow.Table.Columns.Contains(currMainElement.ViewParams.NameOfButtonsColumn) && multiPosition == 1)
                                {
                                    xRow.DataRow[currMainElement.ViewParams.NameOfButtonsColumn] = RowActionsCellInfo.RowActionsTypes.ButtonTemplateAddOccur;
                                }
                                else if (multiPosition > 1)
                                {
                                    if (choiceParent?.IsContainSequenceElements != true)
                                    {
                                        xRow.DataRow[currMainElement.ViewParams.NameOfButtonsColumn] = RowActionsCellInfo.RowActionsTypes.ButtonTemplateDelete;
                                    }
                                }
                            }

                            // The first row built under an active sequence fixes the sequence's
                            // XPath and records the group on that row. Every row under the
                            // sequence, the first one included, carries SequenceXPath.
                            if (sequenceElement != null)
                            {
                                if(sequenceElement.XPath == null)
                                {
                                    sequenceElement.XPath = xPath;
                                    xRow.SequenceElement = sequenceElement.InstGroup;
                                }

                                xRow.SequenceXPath = sequenceElement.XPath;
                            }

                            // Rows below MinElementLevel are built but not added, although result
                            // is still set to true. A positive rowIndex inserts at the same index
                            // in both XRows and Table, which keeps them aligned. rowIndex 0
                            // appends, so index 0 itself is never used for an insert.
                            if (level >= currMainElement.ViewParams.MinElementLevel)
                            {
                                if (rowIndex > 0)
                                {
                                    currMainElement.XRows.Insert(rowIndex, xRow);                                   
                                    // With a cell, a custom in-place editor that covers the cell
                                    // and spans more than one cell is replaced by a one-cell
                                    // editor with the same type and value. Example: an editor over
                                    // two rows of one column has height 2, width 1 and area 2, so
                                    // it is replaced.
                                    if (cell != null)
                                    {
                                        currMainElement.Table.Rows.InsertAt(dRow, rowIndex);

                                        // dodaj wstawienie wiersza wieloliniijnego
                                        var editor = cell.Worksheet.CustomCellInplaceEditors.FirstOrDefault(
                                                e => e.Range.Contains(cell));

                                        if (editor != null)
                                        {
                                            var range = editor.Range;
                                            var height = range.BottomRowIndex - range.TopRowIndex + 1;
                                            var width = range.RightColumnIndex - range.LeftColumnIndex + 1;

                                            if (height * width > 1)
                                            {
                                                var type = editor.EditorType;
                                                var value = editor.Value;

                                                var newRange = editor.Range.Resize(1, 1);

                                                cell.Worksheet.CustomCellInplaceEditors.Remove(editor);
                                                cell.Worksheet.CustomCellInplaceEditors.Add(newRange, type, value);
                                            }
                                        }
                                    }
                                    else
                                        currMainElement.Table.Rows.InsertAt(dRow, rowIndex);
                                }
                                else
                                {
                                    currMainElement.XRows.Add(xRow);
                                    currMainElement.Table.Rows.Add(dRow);
                                }
                            }
                        }

                        // This is reached both for value elements and for new rows, whether or not
                        // the row was inserted.
                        result = true;
                    }

                }
            }



            // Obsługa elementów o więcej niż jednym dziecku
            if (ig.NoOfChildren > 0)
            {
                // Children inherit the occurrence position only when this call added nothing and a
                // parent row exists, as happens for grouping nodes inside an occurrence loop.
                // After a row has been made, children start at position 0 and expand their own
                // occurrences. Example: a repeated group at position 2 calls each child with 2.
                var position = !result && parentRow != null ? multiPosition : 0;

                for (int i = 0; i < ig.NoOfChildren; i++)
                {
                    var currInstGroup = ig.GetChild(i);

                    // When inserting, rowIndex is moved one step further before each child once
                    // anything has been added, so the next row lands below the previous one.
                    // Example: an element inserted at index 5 passes 6 to its first child, and
                    // that child's returned index plus one goes to the next child.
                    if (rowIndex > 0 && result == true)
                    {
                        rowIndex++;
                    }

                    // Children attach to this element's row if one was made, otherwise to
                    // parentRow. Level grows by one only below an InstanceElement, so grouping
                    // nodes do not count as a level. cell is not passed on to children.
                    var isAdded = this.AddRowForElement(xRow ?? parentRow, currInstGroup, (level + ((ig is InstanceElement) ? 1 : 0)),
                        xmlConfig, xsdConfig, redirectionElementName, position, rowIndex, isNewRowAdded);

                    // Child results are ORed in, so true means at least one node in the subtree
                    // added content.
                    result |= isAdded.Item1;
                    rowIndex = isAdded.Item2;
                }
            }

            return (result, rowIndex);
        }
    }
}
