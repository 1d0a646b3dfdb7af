/*
 * Adds rows to a spreadsheet-based editor of an XML document, changing both the XML tree and the
 * row lists behind the sheet. Each command reads the MainElementData kept in the worksheet's Tag
 * and the CellInfo kept in the clicked cell's Tag. It then finds the matching XElemRow by
 * comparing DataRow references. AddOccurRowCommandExecuted and AddNewSequenceChoiceRow use
 * GetTargetElement to pick the anchor for InsertElement, fetch a configuration redirection,
 * compute the table index where new rows start, delegate to AddRowForElement and raise
 * ElementInserting with the added range. AddDetailsRowCommandExecuted instead builds one DataRow
 * and one XElemRow by hand, inserting them at matching offsets in Table.Rows and XRows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Runtime.Caching;

using DevExpress.Mvvm;
using DevExpress.Spreadsheet;

using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;

using PrilaDex.JPK_SF.Interfaces.Services;



namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    #region JPK_SF_EditorViewModel
    /// <summary>
    /// Widok edytora
    /// </summary>
    public partial class JPK_SF_EditorViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Public Methods



        #endregion Public Methods
        #region Private Methods
        /// <summary>
        /// Zwraca element, w odniesieniu do którego ma zostać poprawiony element nadrzędny
        /// </summary>
        /// <param name="parentElement">aktualny element nadrzędny</param>
        /// <param name="mainElement">element główny</param>
        /// <param name="parentIndex">index elementu nadrzędnego w tablicy elementów głównych</param>
        /// <returns></returns>
        private XElemRow GetTargetElement(XElemRow parentElement, MainElementData mainElement, int parentIndex, InstanceElement instanceElement = null)
        {
            // Finds the last existing row of the group being repeated, so the copy lands after it.
            // parentIndex is a Table.Rows index compared against XRows positions, so both lists
            // are expected to share one order.
            XElemRow targetElement = null;
            if (parentElement.SequenceElement != null)
            {
                // dodawany w sekcji sequence
                var ie = parentElement.SequenceElement.GetInstanceElements().LastOrDefault();
                
                // For a sequence, the whole of XRows is searched, not only rows after parentIndex.
                // The last row whose path equals the path of the sequence's final instance element
                // wins, with CutAllIdx applied to both paths.
                targetElement = mainElement.XRows.Where(
                        x => x.XPath != null
                             && CutAllIdx(ie.XPath).Equals(CutAllIdx(x.XPath))
                    ).LastOrDefault();

            }
            else if (instanceElement?.SchemaElement?.Parent is XmlSchemaChoice)
            {
                // In a choice, the candidates are rows after the clicked one that are not deeper
                // than it and whose CutAllIdx path matches. The else branch uses the same filter
                // but compares CutLastIdx paths.
                targetElement = mainElement.XRows.Where(
                        x => mainElement.XRows.IndexOf(x) > parentIndex
                             && x.Level <= parentElement.Level
                             && CutAllIdx(parentElement.XPath).Equals(CutAllIdx(x.XPath))
                    ).LastOrDefault();
            }
            else
            {
                // dodawanie uwzględniając spłaszczenie z choice
                targetElement = mainElement.XRows.Where(
                     x => mainElement.XRows.IndexOf(x) > parentIndex
                          && x.Level <= parentElement.Level
                          && CutLastIdx(parentElement.XPath).Equals(CutLastIdx(x.XPath))
                 ).LastOrDefault();
            }

            // When no later occurrence exists, the clicked row itself becomes the anchor, so the
            // copy goes directly after it.
            if (targetElement == null)
            {
                targetElement = parentElement;
            }
            return targetElement;
        }

        /// <summary>
        /// Wstaw do drzewa kolejny element występujący po elemencie parentElemRow,
        /// jeżeli instanceElementParam jest null kopiujemy ostatnie wystąpienie elementu lub kilku elementów w sequence
        /// przy czym jeżeli parentElemRow jest sequence jest kopiowanych kilka elementów, w przeciwnym wypadku jeden
        /// </summary>
        private bool InsertElement(XElemRow parentElemRow, XElemRow targetElemRow, InstanceElement instanceElementParam = null)
        {
            // elemTmp is the anchor. Each new XElement is added after the previous one, so copied
            // elements keep their order.
            XElement elemTmp = targetElemRow.XElem;
            List<InstanceElement> instanceElements;
            // A sequence row copies one element per instance element of the sequence. Any other
            // row copies only its own InstElem.
            if (parentElemRow.SequenceElement != null)
            {
                instanceElements = parentElemRow.SequenceElement.GetInstanceElements();
            }
            else
            {
                instanceElements = new List<InstanceElement> { parentElemRow.InstElem };
            }

            // When a specific instance element is given, only its XML text is parsed and placed
            // after the anchor, and the loop is skipped.
            if (instanceElementParam != null)
            {
                // kopiujemy tylko podany element
                var elem1 = xmlGen.GetElement(instanceElementParam.SchemaElement, false);
                XElement xElem2 = XElement.Parse(xmlGen.GetElementXMLText(instanceElementParam));
                elemTmp.AddAfterSelf(xElem2);
                elemTmp = xElem2;
            }
            else
            {
                // Example: for a sequence A, B placed after target T, the tree becomes T, A', B',
                // because each new element becomes the anchor for the next.
                foreach (var instanceElementTmp in instanceElements)
                {
                    InstanceElement instanceElement1 = xmlGen.GetElement(instanceElementTmp.SchemaElement, false);
                    // A null result stops the loop with false. Elements inserted in earlier
                    // iterations stay in the tree.
                    if (instanceElement1 == null)
                    {
                        return false;
                    }
                    XElement xElem2 = XElement.Parse(xmlGen.GetElementXMLText(instanceElement1));
                    // AddAfterSelf needs the anchor to have a parent. A parentless anchor makes
                    // the copy the last child of the clicked row's parent element instead.
                    if (elemTmp.Parent == null)
                    {
                        parentElemRow.XElem.Parent.Add(xElem2);
                    }
                    else
                    {
                        elemTmp.AddAfterSelf(xElem2);
                    }

                    elemTmp = xElem2;  // kolejny element wstawiamy jako następny
                }
            }

            // True means every requested element was added.
            return true;
        }

        /// <summary>
        /// Metoda wykonuje akcje związane z dodawaniem nowego wystąpienia elementu powtarzającego się
        /// </summary>
        private void AddOccurRowCommandExecuted(Cell cell)
        {
            // Nothing happens without a clicked cell or without editor data attached to the
            // worksheet.
            if (cell == null || cell.Worksheet.Tag == null)
            {
                return;
            }

            var mainElement = (MainElementData)cell.Worksheet.Tag;
            if (mainElement != null && cell.Tag != null)
            {
                currMainElement = mainElement;
                // The row count before insertion gives the number of added rows and serves as the
                // end position when no later row exists.
                int liczbaWierszyPrzed = mainElement.Table.Rows.Count;

                // parentIndex is the clicked row's position in the DataTable. parentElemRow is the
                // XElemRow holding that same DataRow instance.
                int parentIndex = mainElement.Table.Rows.IndexOf(((CellInfo)cell.Tag).DataRow);
                XElemRow parentElemRow = mainElement.XRows.Where(x => x.DataRow == ((CellInfo)cell.Tag).DataRow).FirstOrDefault();
                if (parentElemRow != null)
                {
                    // element is null when InstanceGroup is not an InstanceElement.
                    // GetTargetElement then cannot take its choice branch.
                    InstanceElement element = parentElemRow.InstanceGroup as InstanceElement;

                    XElemRow targetElement = GetTargetElement(parentElemRow, mainElement, parentIndex, element);
                    // targetIndex is the anchor's DataTable position, which the sequence case
                    // below uses as its search start.
                    int targetIndex = mainElement.Table.Rows.IndexOf(targetElement.DataRow);
                    string redirection = string.Empty;

                    // kopiujemy rodzica bez spłaszczenia z choice - musi być kopiowany daleki rodzic, nawet jak ma sibling-a
                    if (!InsertElement(parentElemRow, targetElement))
                    {
                        // If the XML copy failed, no rows are added and no event is raised.
                        return;
                    }

                    // ustalamy index od którego będziemy wkładać endRecordIndex
                    xmlConfigRedirectionService.GetRedirection(mainElement.ConfigXPath, ref xsdConfigRepository, ref redirection);

                    // The XML has now been changed. These branches find the first row in front of
                    // which the new spreadsheet rows go. For a sequence, that is the first row
                    // after the anchor that is not deeper than it. Example: anchor at level 2,
                    // index 5, rows 6–7 at level 3, row 8 at level 2, so row 8 is chosen.
                    if (parentElemRow.IsSequence)
                    {
                        targetElement = mainElement.XRows.Where(
                           x => mainElement.XRows.IndexOf(x) > targetIndex
                                && !(x.Level > targetElement.Level)
                            ).FirstOrDefault();
                    }

                    else if (element.SchemaElement.Parent is XmlSchemaChoice)
                    {
                        // For a choice, the last row is taken whose parent path, through
                        // CutLastIdx, equals that of the clicked row's parent. parentElemRow
                        // itself meets this condition, so Last has a candidate.
                        XElemRow parentTmp = mainElement.XRows.Where(
                            x => CutLastIdx(parentElemRow.Parent.XPath).Equals(CutLastIdx(x.Parent.XPath))
                        ).Last();
                        // The new rows start at the first XRows entry after that last sibling's
                        // table position.
                        int index = mainElement.Table.Rows.IndexOf(parentTmp.DataRow);
                        targetElement = mainElement.XRows.Where(
                            x => mainElement.XRows.IndexOf(x) > index
                        ).FirstOrDefault();
                    }
                    else
                    {
                        // Otherwise the first later row is taken that is not deeper and whose
                        // CutLastIdx path differs. That is the row just past the run of
                        // occurrences of the repeated element.
                        targetElement = mainElement.XRows.Where(
                            x => mainElement.XRows.IndexOf(x) > parentIndex
                                 && x.Level <= parentElemRow.Level
                                 && !CutLastIdx(parentElemRow.XPath).Equals(CutLastIdx(x.XPath))
                        ).FirstOrDefault();
                    }
                    // With no such row, the new rows are appended after the former last table row.
                    if (targetElement == null)
                    {
                        targetIndex = liczbaWierszyPrzed;
                    }
                    else
                    {
                        targetIndex = mainElement.Table.Rows.IndexOf(targetElement.DataRow);
                    }
                    
                    // multiPosition is the occurrence number of the new copy: matching existing
                    // rows plus one. Example: three matches give 4. A choice counts by parent
                    // path, anything else by the row's own path.
                    int multiPosition = 0;
                    // żeby nie generować w nieskończoność
                    if (element?.SchemaElement.Parent is XmlSchemaChoice)
                    {
                        multiPosition = mainElement.XRows.Where(
                            x => CutLastIdx(parentElemRow.Parent.XPath).Equals(CutLastIdx(x.Parent.XPath))
                            ).Count() + 1;
                    }
                    else
                    {
                        multiPosition = mainElement.XRows.Where(
                            x => CutLastIdx(parentElemRow.XPath).Equals(CutLastIdx(x.XPath))
                            ).Count() + 1;
                    }
                    // The clicked row's InstanceGroup is rebuilt under its parent at the clicked
                    // row's level, starting at targetIndex.
                    AddRowForElement(parentElemRow.Parent, parentElemRow.InstanceGroup, parentElemRow.Level, xmlConfigRepository, xsdConfigRepository, redirection, multiPosition, targetIndex, true, cell);

                    // The shared sequenceElement is cleared once the rows exist.
                    sequenceElement = null;
                    int liczbaWierszyPo = mainElement.Table.Rows.Count;
                    // ElementInserting gets an inclusive range. Example: 20 rows before, 23 after,
                    // targetIndex 12, so rows 12 to 14 are passed.
                    int liczbaWierszyDodanych = liczbaWierszyPo - liczbaWierszyPrzed;
                    if (ElementInserting != null)
                    {
                        ElementInserting(mainElement, cell.Worksheet, targetIndex, targetIndex + liczbaWierszyDodanych - 1, true);
                    }
                }
            }
        }

        /// <summary>
        /// Metoda wykonuje akcje związane z dodawaniem nowego elementu wyboru z sekwencji
        /// </summary>
        private void AddNewSequenceChoiceRow(Cell cell, InstanceElement instanceElement)
        {
            // Same guard as for repeated occurrences: both the cell and the worksheet's editor
            // data must exist.
            if (cell == null || cell.Worksheet.Tag == null)
            {
                return;
            }

            var mainElement = (MainElementData)cell.Worksheet.Tag;
            if (mainElement != null && cell.Tag != null)
            {
                currMainElement = mainElement;
                int liczbaWierszyPrzed = mainElement.Table.Rows.Count;

                int parentIndex = mainElement.Table.Rows.IndexOf(((CellInfo)cell.Tag).DataRow);
                XElemRow parentElemRow = mainElement.XRows.Where(x => x.DataRow == ((CellInfo)cell.Tag).DataRow).FirstOrDefault();
                if (parentElemRow != null)
                {
                    // Passing null as the instance element means only the sequence branch or the
                    // CutLastIdx branch of GetTargetElement can apply.
                    XElemRow targetElement = GetTargetElement(parentElemRow, mainElement, parentIndex, null);
                    int targetIndex = mainElement.Table.Rows.IndexOf(targetElement.DataRow);
                    string redirection = string.Empty;

                    // kopiujemy rodzica bez spłaszczenia z choice - musi być kopiowany daleki rodzic, nawet jak ma sibling-a
                    if (!InsertElement(parentElemRow, targetElement, instanceElement))
                    {
                        // InsertElement receives instanceElement, so only the chosen element is
                        // copied into the XML. A false result stops before any rows change.
                        return;
                    }

                    // ustalamy index od którego będziemy wkładać endRecordIndex
                    xmlConfigRedirectionService.GetRedirection(mainElement.ConfigXPath, ref xsdConfigRepository, ref redirection);

                    // The new rows start either at the first row after the anchor that is not
                    // deeper than it, or at the first later row past the clicked element's
                    // occurrences.
                    if (parentElemRow.IsSequence)
                    {
                        targetElement = mainElement.XRows.Where(
                           x => mainElement.XRows.IndexOf(x) > targetIndex
                                && !(x.Level > targetElement.Level)
                            ).FirstOrDefault();
                    }
                    else
                    {
                        targetElement = mainElement.XRows.Where(
                            x => mainElement.XRows.IndexOf(x) > parentIndex
                                 && x.Level <= parentElemRow.Level
                                 && !CutLastIdx(parentElemRow.XPath).Equals(CutLastIdx(x.XPath))
                        ).FirstOrDefault();
                    }
                    // If no later row qualifies, the rows are appended at the former end of the
                    // table.
                    if (targetElement == null)
                    {
                        targetIndex = liczbaWierszyPrzed;
                    }
                    else
                    {
                        targetIndex = mainElement.Table.Rows.IndexOf(targetElement.DataRow);
                    }

                    int i = mainElement.XRows.Where(
                        x => CutLastIdx(parentElemRow.XPath).Equals(CutLastIdx(x.XPath))
                        ).Count();
                    // Unlike the occurrence command, the chosen element is built one level up, at
                    // the parent's level, and with position 0.
                    AddRowForElement(parentElemRow.Parent, instanceElement, parentElemRow.Parent.Level, xmlConfigRepository, xsdConfigRepository, redirection, 0, targetIndex, true, cell);

                    sequenceElement = null;
                    int liczbaWierszyPo = mainElement.Table.Rows.Count;
                    // As in the occurrence command, the added count turns targetIndex into an
                    // inclusive range for ElementInserting.
                    int liczbaWierszyDodanych = liczbaWierszyPo - liczbaWierszyPrzed;
                    if (ElementInserting != null)
                    {
                        ElementInserting(mainElement, cell.Worksheet, targetIndex, targetIndex + liczbaWierszyDodanych - 1, true);
                    }

                    // The chosen element's value cell is found as the first value-column cell
                    // whose row text in the first column equals the element's Documentation. It is
                    // unlocked and painted white so it can be edited.
                    CellInfo valueCell = currMainElement.Cells.FirstOrDefault(x => x.Column == mainElement.ViewParams.NameOfValueColumn && x.DataRow.ItemArray[0].ToString() == instanceElement.Documentation);
                    if (valueCell != null && valueCell.Cell != null)
                    {
                        valueCell.Cell.Protection.Locked = false;
                        valueCell.Cell.FillColor = System.Drawing.Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Metoda wykonuje akcje związane z dodawaniem nowego wiersza dotyczącego objaśnień
        /// </summary>
        private void AddDetailsRowCommandExecuted(Cell cell, AdditionalElementType type)
        {
            // Every failure, including the missing schema element below, is passed to
            // HandleException instead of leaving the command.
            try
            {
                if (cell == null || cell.Worksheet.Tag == null)
                {
                    return;
                }

                var mainElement = (MainElementData)cell.Worksheet.Tag;
                if (mainElement != null && cell.Tag != null)
                {
                    // The DataTable index and the XRows index are tracked separately. Both inserts
                    // use the same offset of 1 + xTreeRowIndex, which keeps the lists aligned.
                    int parentDataTableIndex = mainElement.Table.Rows.IndexOf(((CellInfo)cell.Tag).DataRow);
                    XElemRow parentElemRow = mainElement.XRows.Where(x => x.DataRow == ((CellInfo)cell.Tag).DataRow).FirstOrDefault();
                    if (parentElemRow != null)
                    {
                        int parentXRowsIndex = mainElement.XRows.IndexOf(parentElemRow);
                        // nowy wiersz
                        DataRow newRow = mainElement.Table.NewRow();
                        // przypisanie kodu akcji do kolumny przycisków (usunięcie wiersza)
                        newRow[mainElement.ViewParams.NameOfButtonsColumn] = RowActionsCellInfo.RowActionsTypes.ButtonTemplateDelete;

                        // xTreeRowIndex is the number of rows skipped below the parent, where 0
                        // means the new row goes directly under it.
                        int xTreeRowIndex = 0;
                        // dodanie elementu dodatkowego w drzewie instancji
                        if (type == AdditionalElementType.Other)
                        {
                            // znajdz ewentualny istniejący element dodatkwoy 'Pozostałe' dla podanego elementu nadrzędnego
                            var otherAdditionalRow = mainElement.XRows.Where(x => x.AdditionalElementType != AdditionalElementType.User && mainElement.XRows.IndexOf(x) > parentXRowsIndex).FirstOrDefault();
                            // The search covers every later row that is not of type User, not just
                            // the parent's subtree. If the first such row is already Other, the
                            // command is refused. Otherwise the new row goes just before it.
                            // Example: parent at 10 and found row at 14 give 14 − 10 − 1 = 3, so
                            // the insert lands at 14.
                            if (otherAdditionalRow != null)
                            {
                                if (otherAdditionalRow.AdditionalElementType == AdditionalElementType.Other)
                                {
                                    // element 'Pozostałe' juz istnieje - nie dodawaj, informuj 
                                    SendMessageToUser("Element może zawierać tylko jedną pozycję 'Pozostałe'.", MessageType.Information, PossibleActions.OK);
                                    return;
                                }
                                else
                                {
                                    xTreeRowIndex = mainElement.XRows.IndexOf(otherAdditionalRow) - parentXRowsIndex - 1;
                                }
                            }
                        }
                        else if (type == AdditionalElementType.Basic)
                        {
                            // A Basic row under a numbered root other than the first skips all
                            // deeper rows below the parent. The new row then follows the parent's
                            // whole subtree. Example: parent at level 1 followed by two level 2
                            // rows gives 2.
                            if (parentElemRow.AdditionalElementRootName.StartsWith("PozycjaUszczegolawiajaca_") && !parentElemRow.AdditionalElementRootName.Equals("PozycjaUszczegolawiajaca_1"))
                            {
                                // to nie jest pierwszy "PozycjaUszczegolawiajaca" tej grupy, więc filtrowanie nie będzie konieczne
                                while (parentXRowsIndex + 1 + xTreeRowIndex < mainElement.XRows.Count
                                    && mainElement.XRows[parentXRowsIndex + 1 + xTreeRowIndex].Level >= parentElemRow.Level + 1)
                                {
                                    xTreeRowIndex++;
                                }
                            }
                            else if (parentElemRow.AdditionalElementRootName.Equals("PozycjaUszczegolawiajaca"))
                            {
                                // The unnumbered root skips rows deeper than the parent in the
                                // same way. Other root names keep offset 0.
                                xTreeRowIndex = 0;
                                while (parentXRowsIndex + 1 + xTreeRowIndex < mainElement.XRows.Count && mainElement.XRows[(parentXRowsIndex + 1 + xTreeRowIndex)].Level > parentElemRow.Level) xTreeRowIndex++;
                            }
                        }
                        // wstawienie wiersza
                        mainElement.Table.Rows.InsertAt(newRow, parentDataTableIndex + 1 + xTreeRowIndex);
                        // nowy obiekt XElemRow
                        XElemRow newXElemRow = new XElemRow() { Name = parentElemRow.Name, Number = parentElemRow.Number, Level = parentElemRow.Level, InstElem = parentElemRow.InstElem, DataRow = newRow };
                        // The new row starts as a copy of the parent's name, number, level and
                        // InstElem, and is linked to the parent as its child.
                        newXElemRow.AdditionalElementType = type;
                        newXElemRow.Parent = parentElemRow;


                        string elemName = null;
                        // The element name comes from the root name for Basic, from the parent's
                        // own element name for Occur, and from the enum description otherwise.
                        if (type == AdditionalElementType.Basic)
                        {
                            elemName = parentElemRow.AdditionalElementRootName;
                        }
                        else if (type == AdditionalElementType.Occur)
                        {
                            elemName = parentElemRow.InstElem.QualifiedName.Name;
                        }
                        else
                        {
                            elemName = (type).GetEnumDescription();
                        }
                        string sXPath = string.Empty;
                        // If that name differs from the current element, the row stands for a
                        // schema child. The child's XPath and level are then set. Otherwise XPath
                        // stays unset and sXPath stays empty.
                        if (!string.Equals(newXElemRow.InstElem.QualifiedName.Name, elemName))
                        {
                            InstanceElement instanceElement = (InstanceElement)newXElemRow.InstElem.GetChild(elemName);
                            if (instanceElement == null)
                            {
                                throw new Exception(string.Format("Nie odnaleziono w XSD elementu dodatkowego o nazwie '{0}'", elemName));
                            }
                            newXElemRow.InstElem = instanceElement;
                            // A path with index 0 is built first only to count existing rows with
                            // the same CutLastIdx path. Two existing rows give index 3 for the
                            // real path.
                            sXPath = GetIndexedXPath(currMainElement, parentElemRow, instanceElement.XPath, 0);
                            int xTreeRowIndex2 = mainElement.XRows.Where(x => CutLastIdx(sXPath).Equals(CutLastIdx(x.XPath))).Count() + 1;
                            newXElemRow.XPath = GetIndexedXPath(currMainElement, parentElemRow, instanceElement.XPath, xTreeRowIndex2);
                            newXElemRow.Name = newXElemRow.InstElem.Documentation ?? (newXElemRow.InstElem).QualifiedName.Name;
                            newXElemRow.Level++;
                        }

                        // This insert uses the same offset as the DataTable insert, so DataRow and
                        // XElemRow stay at corresponding positions.
                        mainElement.XRows.Insert(parentXRowsIndex + 1 + xTreeRowIndex, newXElemRow);

                        /// przeniesienie aktywnej komórki na dodany wiersz
                        cell.Worksheet.SelectedCell = cell.Worksheet[cell.RowIndex + xTreeRowIndex + 1, 1];

                        // Only the Other and Basic branches change xTreeRowIndex. For User it is
                        // 0, so RowIndex + 1 is the new row.
                        if (AdditionalElementType.User == type)
                        {
                            cell.Worksheet.Rows[cell.RowIndex + 1].Height = 20;
                        }
                        else if (AdditionalElementType.Other == type)
                        {
                            cell.Worksheet.Rows[cell.RowIndex + xTreeRowIndex + 1].Height = 10;
                        }

                        // kolumna z przyciskami
                        CellInfo cellInfo = new RowActionsCellInfo(mainElement.ViewParams.NameOfButtonsColumn, newRow, RowActionsCellInfo.RowActionsTypes.ButtonTemplateDelete);
                        // The delete-button CellInfo is attached both to the sheet cell in the
                        // clicked column and to mainElement.Cells.
                        cell.Worksheet[cell.RowIndex + xTreeRowIndex + 1, cell.ColumnIndex].Tag = cellInfo;
                        mainElement.Cells.Add(cellInfo);

                        // kolumna z nazwami
                        cellInfo = new CellInfo(mainElement.ViewParams.NameOfNameColumn, newRow, false, (AdditionalElementType.User == type) || (AdditionalElementType.Other == type) ? typeof(int) : typeof(string))
                        {
                            XPath = sXPath
                        };
                        // User and Other rows get template text in the name column, and their
                        // CellInfo value type is int. User's template receives five empty fields.
                        if (AdditionalElementType.User == type || (AdditionalElementType.Other == type))
                        {
                            if (AdditionalElementType.User == type)
                            {
                                newRow[mainElement.ViewParams.NameOfNameColumn] = CellInfo.GetFormatedTextForTemplateCell(TemplateType.UserAdditionalElement, new List<string> { "", "", "", "", "" });
                                cellInfo.TemplateType = TemplateType.UserAdditionalElement;
                            }
                            else
                            {
                                newRow[mainElement.ViewParams.NameOfNameColumn] = CellInfo.GetFormatedTextForTemplateCell(TemplateType.OtherAdditionalElement, null);
                                cellInfo.TemplateType = TemplateType.OtherAdditionalElement;
                            }
                        }
                        else if (AdditionalElementType.Occur == type)
                        {
                            // An Occur row repeats the parent's displayed name.
                            newRow[mainElement.ViewParams.NameOfNameColumn] = parentElemRow.DataRow[mainElement.ViewParams.NameOfNameColumn];
                        }
                        // The name-column CellInfo is attached to column 1 of the new sheet row.
                        cell.Worksheet[cell.RowIndex + xTreeRowIndex + 1, 1].Tag = cellInfo;
                        mainElement.Cells.Add(cellInfo);

                        // The event's start and end are the same index, and false is passed,
                        // because only this one row was added.
                        int lineIndexForNewSpreadsheetLine = parentDataTableIndex + 1 + xTreeRowIndex;
                        if (ElementInserting != null)
                        {
                            // Korekta wstawiania linii - konieczna by zachowane były formaty wierszy;
                            // zakres wiersza jest przekazany jak dla nowo dodanego, bez aktualizacji formatu z zakresu elementu nadrzędnego
                            ElementInserting(mainElement, cell.Worksheet, lineIndexForNewSpreadsheetLine, lineIndexForNewSpreadsheetLine, false);
                        }
                    }
                }
            } catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        #endregion Private Methods
    }
    #endregion JPK_SF_EditorViewModel
}
