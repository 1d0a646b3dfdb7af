/*
 * Command handlers for an editor that shows a JPK_SF XML document as spreadsheet worksheets:
 * deleting detail rows, printing, attachments, attachment and field cells, Excel export, formula
 * recalculation and checking choice-selector arguments. Handlers find the MainElementData behind a
 * command through the worksheet Tag or through the CellInfo stored in a cell's Tag. They then
 * update its XRows, Cells, Table, ChoiceParents and Attachments, and the shared xmlDoc, together.
 * Printing, export and full recalculation go through a print service and delegates that the host
 * must assign first. Most availability checks return false while LoadingData is set.
 */
using DevExpress.Mvvm;
using DevExpress.Spreadsheet;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.Helpers;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Enums;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    public partial class JPK_SF_EditorViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Komendy

        #region Worksheet

        /// <summary>
        /// Removes one detail row, or every row of a sequence, from the worksheet model and from
        /// the XML. Any exception, including one from a parent row that cannot be found, goes to
        /// HandleException.
        /// </summary>
        public void DeleteDetailsRowCommandExecuted(Cell cell)
        {
            try
            {
                // Both tags are needed: the cell's tag supplies RowInfo, and the worksheet's tag
                // is the MainElementData being edited.
                if (cell?.Tag == null || cell.Worksheet.Tag == null)
                {
                    return;
                }

                MainElementData mainElement = (MainElementData)cell.Worksheet.Tag;
                if (mainElement != null)
                {
                    // The row that owns the clicked detail row is matched by XPath. Its IsSequence
                    // flag decides whether one row or a whole group is deleted.
                    XElemRow parentElement = mainElement.XRows.Where(x => x.XPath == cell.RowInfo.ParentElement).FirstOrDefault();

                    List<XElemRow> xRows;
                    if (!parentElement.IsSequence)//opcja pojedyńczego wiersza szczegółowego
                    {
                        xRows = new List<XElemRow>();
                        xRows.Add(parentElement);
                    }
                    else//sekwencja wierszy szczegółowych
                    {
                        // For a sequence, every row whose SequenceParent is the parent's XPath is
                        // a starting point for a deletion.
                        xRows = mainElement.XRows.Where(x => x.SequenceParent == parentElement.XPath).ToList();
                    }

                    foreach (XElemRow fromElement in xRows)
                    {
                        int fromIndex = mainElement.XRows.IndexOf(fromElement);

                        // The LastChild row marks the end of the block and is itself kept. With no
                        // such row, the block runs to the end of XRows.
                        XElemRow lastElement = mainElement.XRows.Where(x => x.XPath == cell.RowInfo.LastChild).FirstOrDefault();
                        int lastIndex = 0;
                        if (lastElement == null)
                        {
                            lastIndex = mainElement.XRows.Count - 1;
                        }
                        else
                        {
                            // Example: with fromIndex 3 and LastChild at index 7, lastIndex is 6,
                            // so rows 6, 5, 4 and 3 are removed.
                            lastIndex = mainElement.XRows.IndexOf(lastElement) - 1;

                            // Every row below the deleted one has its XPath, and for sequences its
                            // SequenceXPath, rewritten by DecreaseLastIdx. The deleted row is not
                            // included because its RowIndex is not greater than its own.
                            foreach (var element in mainElement.XRows.Where(x => x.RowIndex > fromElement.RowIndex).ToList())
                            {
                                element.XPath = DecreaseLastIdx(element.XPath);
                                if (parentElement.IsSequence)
                                {
                                    element.SequenceXPath = DecreaseLastIdx(element.SequenceXPath);
                                }
                            }
                        }


                        // Rows are removed from the highest index down, so that RemoveAt does not
                        // shift the indexes still waiting to be removed.
                        for (int index = lastIndex; index >= fromIndex; index--)
                        {
                            XElemRow delElement = mainElement.XRows[index];

                            // Cells, XRows entries and table rows are removed together, so the
                            // three collections stay matched by DataRow.
                            mainElement.Cells.RemoveAll(x => x.DataRow == delElement.DataRow);
                            mainElement.XRows.RemoveAt(index);
                            mainElement.Table.Rows.Remove(delElement.DataRow);

                            // Choice parents tied to the deleted row are looked up first. When
                            // none match, the lookup falls back to those whose child rows include
                            // it.
                            List<ChoiceParent> delParents = mainElement.ChoiceParents.Where(x => x.IsRow(delElement)).ToList();
                            if (delParents != null && !delParents.Any())//szukam wśród dzieci
                            {
                                delParents = mainElement.ChoiceParents.Where(x => x.IsChildRow(delElement)).ToList();
                            }

                            // Below level 1, the parent whose XPath equals the row's ParentElement
                            // is dropped. The remaining matches are renumbered from 1, so with
                            // three matches the two left get MultiPosition 1 and 2.
                            if (delParents != null && delParents.Count() > 1 && delElement.Level > 1)//wśród dzieci jest więcej niż jeden element - usuwamy jeden i zmieniamy kolejność
                            {
                                var delParent = delParents.FirstOrDefault(x => x.XPath == delElement.ParentElement);
                                mainElement.ChoiceParents.Remove(delParent);

                                delParents = mainElement.ChoiceParents.Where(x => x.IsChildRow(delElement)).ToList();
                                int multiPosition = 1;
                                foreach (var ch in delParents)
                                {
                                    ch.MultiPosition = multiPosition;
                                    multiPosition++;
                                }
                            }
                            else if (delParents != null && delParents.Count() > 1)//wśród dzieci jest więcej niż jeden element, ale to element poziomu 1 - usuwamy jeden
                            {
                                mainElement.ChoiceParents.Remove(delParents.Last());
                            }
                            else if (delParents != null && delParents.Any())//sprawdzamy czy wszystkie pola są puste
                            {
                                // A single remaining choice group is removed only when every one
                                // of its field rows holds no data.
                                if (delParents.All(ch => ch.FieldRow.IsDataRowEmpty()))
                                {
                                    mainElement.ChoiceParents.Remove(delParents.Last());
                                }
                            }
                        }

                        // Elements found by the row's XPath are deleted from the XML document.
                        // This uses fromElement's XPath, which the renumbering above did not
                        // change.
                        xmlDoc.XPathSelectElements(fromElement.XPath, nsmgr).Remove();

                        // Selection moves to column 1 of the row that was clicked.
                        cell.Worksheet.SelectedCell = cell.Worksheet[cell.RowIndex, 1];
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Deleting is always allowed; DeleteDetailsRowCommandExecuted does its own checks on the
        /// cell.
        /// </summary>
        private bool CanDeleteDetailsRowCommand(Cell cell)
        {
            return true;
        }

        #endregion

        #region Print

        /// <summary>
        /// Print commands stay disabled until InitializePrinting has supplied a service. For that
        /// reason the handlers below call printService without a null check.
        /// </summary>
        private bool CanExecuteShowPrintOptionsCommand()
        {
            return !LoadingData && printService != null && printService.CanShowPrintOptions();
        }

        private void ShowPrintOptionsCommandExecuted()
        {
            printService.ShowPrintOptions();
        }

        private bool CanExecutePrintPreviewCommand()
        {
            return !LoadingData && printService != null && printService.CanPrintPreview();
        }

        private void PrintPreviewCommandExecuted()
        {
            printService.PrintPreview();
        }

        private bool CanExecutePrintCommand()
        {
            return !LoadingData && printService != null && printService.CanPrint();
        }

        private void PrintCommandExecuted()
        {
            printService.Print();
        }

        /// <summary>
        /// Hooks that the host sets for print options; this code only stores them.
        /// </summary>
        public Action<JPK_SF_PrintCustomOptions> SetPrintOptions { get; set; }
        public Func<JPK_SF_PrintCustomOptions> GetPrintOptions { get; set; }

        public void InitializePrinting(IJPK_SF_PrintService printService)
        {
            this.printService = printService;
        }


        #endregion

        #region Attachment

        /// <summary>
        /// Adding attachments requires an active sheet whose presentation parameters include an
        /// Attachments table, and a document that is not signed.
        /// </summary>
        private bool CanAddAttachmentsCommand(IWorkbook workbook)
        {
            MainElementData selectedData = GetSelectedData(workbook);
            return selectedData != null && selectedData.ViewPresentationParams != null
                && selectedData.ViewPresentationParams.WorksheetTables.Any(x => x.Type == WorksheetTableType.Attachments)
                && !documentContext.CreationParameters.Signed;
        }

        private void AddAttachmentsCommandExecuted(IWorkbook workbook)
        {
            MainElementData selectedData = GetSelectedData(workbook);
            if (selectedData == null)
            {
                return;
            }

            try
            {
                // A null result from the selection dialog means nothing was chosen, and no change
                // is made.
                var addedAttachments = uiService.SelectAttachments(true);
                if (addedAttachments != null)
                {
                    // The group rows are computed once and reused for every attachment added in
                    // this call.
                    var attachmentsMainGroup = AttachmentsXElemRows(selectedData);

                    foreach (var attachment in addedAttachments)
                    {
                        // RowDataCreated is raised once for each attachment, with the cells that
                        // the Add call returned.
                        var cellsToUpdate = selectedData.Attachments.Add(attachment, attachmentsMainGroup);
                        if (RowDataCreated != null)
                        {
                            RowDataCreated(this, cellsToUpdate, selectedData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private void ShowAttachmentCommandExecuted(Cell cell)
        {
            MainElementData selectedData = GetSelectedData(cell);
            if (selectedData == null)
            {
                return;
            }

            try
            {
                CellInfo ci = cell.Tag as CellInfo;
                uiService.PreviewAttachment(selectedData.Attachments.Get(ci));
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Asks for confirmation, naming the attachment, before deleting the row that holds it.
        /// </summary>
        private void DeleteAttachmentCommandExecuted(Cell cell)
        {
            MainElementData selectedData = GetSelectedData(cell);
            if (selectedData == null)
            {
                return;
            }

            CellInfo ci = cell.Tag as CellInfo;
            string question = $"Czy chcesz usunąć '{selectedData.Attachments.Get(ci).ToString()}'?";
            if (SendMessageToUser(question, MessageType.Question, PossibleActions.YesNo) == UserResponse.Yes)
            {
                // All cells on the attachment's data row are gathered, and RowDataDeleting is
                // raised before Delete. Listeners therefore see those cells while they are still
                // present.
                List<CellInfo> cellsToUpdate = selectedData.Cells.Where(x => x.DataRow == ci.DataRow).ToList(); 
                if (RowDataDeleting != null)
                {
                    RowDataDeleting(this, cellsToUpdate, selectedData);
                }

                selectedData.Attachments.Delete(ci);
            }
        }

        /// <summary>
        /// Returns null while data is loading or when the active worksheet's Tag is not a
        /// MainElementData.
        /// </summary>
        private MainElementData GetSelectedData(IWorkbook workbook)
        {
            if (LoadingData)
            {
                return null;
            }

            var selectedSheetTag = workbook.Worksheets.ActiveWorksheet.Tag ?? null;
            if (selectedSheetTag == null || !(selectedSheetTag is MainElementData))
            {
                return null;
            }

            return selectedSheetTag as MainElementData;
        }

        /// <summary>
        /// Finds the main element whose Cells list contains this cell's CellInfo, compared with ==.
        /// Returns null while loading or when the tag is not a CellInfo.
        /// </summary>
        private MainElementData GetSelectedData(Cell cell)
        {
            if (LoadingData)
            {
                return null;
            }

            if (cell == null || cell.Tag == null || !(cell.Tag is CellInfo))
            {
                return null;
            }

            CellInfo ci = cell.Tag as CellInfo;
            return mainElements.Where(x => x.Cells.Any(c => c == ci)).FirstOrDefault();
        }


        #endregion

        #region FieldCell

        /// <summary>
        /// An attachment field asks the user to pick one and stores the first item selected. Any
        /// other field gets a plain Add.
        /// </summary>
        private void FieldAddCommandExecuted(Cell cell)
        {
            if (cell != null && cell.Tag is FieldCellInfo)
            {
                FieldCellInfo fci = cell.Tag as FieldCellInfo;
                if (fci != null)
                {
                    if (fci.IsAttachment)
                    {
                        try
                        {
                            var selectedAttachments = uiService.SelectAttachments(false);
                            if (selectedAttachments != null)
                            {
                                fci.Add(selectedAttachments.FirstOrDefault());
                            }
                        }
                        catch (Exception ex)
                        {
                            HandleException(ex);
                        }
                    }
                    else
                    {
                        fci.Add();
                    }
                }
            }
        }

        /// <summary>
        /// Preview runs only when the field already holds an attachment.
        /// </summary>
        private void FieldShowCommandExecuted(Cell cell)
        {
            if (cell != null && cell.Tag is FieldCellInfo)
            {
                FieldCellInfo fci = cell.Tag as FieldCellInfo;
                if (fci != null && fci.Attachment != null)
                {
                    uiService.PreviewAttachment(fci.Attachment);
                }
            }
        }

        /// <summary>
        /// Clearing the field is left entirely to the FieldCellInfo.
        /// </summary>
        private void FieldDeleteCommandExecuted(Cell cell)
        {
            if (cell != null && cell.Tag is FieldCellInfo)
            {
                FieldCellInfo fci = cell.Tag as FieldCellInfo;
                if (fci != null)
                {
                    fci.Clear();
                }
            }
        }

        #endregion

        #region ExcelExport

        /// <summary>
        /// The workbook argument is ignored; export depends only on the loading state.
        /// </summary>
        private bool CanExecuteExportToExcelCommand(object worbook)
        {
            return !LoadingData && IsDataLoaded;
        }

        private void ExportToExcelCommandExecuted(object workbook)
        {
            // The XML file's name without its extension becomes the suggested name for the
            // workbook.
            string fileName = Path.GetFileNameWithoutExtension(xmlFilePath);

            // A null path means the save dialog was cancelled, and nothing is exported.
            string result = uiService.SaveFile("Skoroszyt programu Excel|*.xlsx|Skoroszyt programu Excel 97-2003|*.xls", "xlsx", fileName);
            if (result != null)
            {
                // This exception is not caught in this handler, so it reaches whoever runs the
                // command.
                if (ExportToExcel == null)
                {
                    throw new InvalidOperationException("Brak metody do obsługi eksportu JPK_SF do Excel'a.");
                }

                ExportToExcel(workbook, result);
                // The success message names the file and its folder separately.
                SendMessageToUser($"Eksport do Excel'a zakończony pomyślnie.\nPlik \"{Path.GetFileName(result)}\" został zapisany w katalogu:\n\"{Path.GetDirectoryName(result)}\".",
                    MessageType.Information, PossibleActions.OK);
            }
        }

        public Action<object, string> ExportToExcel { get; set; }

        #endregion

        #region CalculateFormulas

        /// <summary>
        /// Recalculation needs loaded data. When creation parameters exist, it also needs company
        /// data or at least one balance or RZiS schema. With no parameters it is allowed.
        /// </summary>
        private bool CanExecuteCalculateCommand(object workbook)
        {
            if (LoadingData || !IsDataLoaded)
            {
                return false;
            }

            JPK_SF_CreationParameters par = documentContext.CreationParameters;
            if (par != null)
            {
                return par.UseCompanyData || !string.IsNullOrEmpty(par.BilansSchema) || !string.IsNullOrEmpty(par.RZiSSchema); 
            }

            return true;
        }

        private void CalculateFullCommandExecuted(object workbook)
        {
            // The delegate is checked before any repository is cleared, so a missing delegate
            // leaves the cached data as it was.
            if (CalculateFull == null)
            {
                throw new InvalidOperationException("Brak metody do obsługi przeliczenia formuł dla całego skoroszytu.");
            }

            // Cached company data is cleared everywhere except in repositories that import their
            // data from a file, which keep it.
            foreach (ICompanyDataFormulaRepository repo in companyDataFormulaRepositories.Where(x => !(x is IImportJpkSFDataFromFile<CompanyData>)))
            {
                repo.Clear();
            }

            // Financial statement services that import values from a file are skipped in the same
            // way.
            foreach (ICalculateFinancialStatementService formulaRepository in financialStatementServices.Where(x => !(x is IImportJpkSFDataFromFile<IEnumerable<FinancialStatementValue>>)))
            {
                formulaRepository.Clear();
            }

            CalculateFull(workbook);
        }

        public Action<object> CalculateFull { get; set; }
        public Func<Dictionary<string, string>> GetAllFormulas { get; set; }

        #endregion

        #region Choice

        /// <summary>
        /// Valid only for a sequence of exactly two objects with non-null first and last items.
        /// With a count of two, that covers both arguments.
        /// </summary>
        private bool CanExecuteChoiceSelectorChangedCommand(object parameters)
        {
            if (parameters == null)
            {
                return false;
            }

            var args = parameters as IEnumerable<object>;
            if (args == null || args.Count() != 2 || args.FirstOrDefault() == null || args.LastOrDefault() == null)
            {
                return false;
            }

            return true;
        }

        #endregion

        #endregion
    }
}
