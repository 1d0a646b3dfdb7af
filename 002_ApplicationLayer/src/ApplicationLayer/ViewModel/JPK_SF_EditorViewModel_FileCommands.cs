/*
 * Runs the editor's file commands: creating, opening and reloading a JPK_SF XML document, editing
 * its properties, and importing data into it from an external XML report or a CSV file. Most
 * commands have a CanExecute guard that needs a loaded xmlDoc and no load in progress. New and
 * open set the XML and XSD paths and then call LoadData. XML import runs the importer as a test
 * pass and then as a real import, and reloads the data afterwards. CSV import passes the parsed
 * data to repositories and statement services, recalculates the workbook through the CalculateFull
 * delegate, and reports the counts to the user.
 */
using System;
        using System.Collections.Generic;
        using System.ComponentModel;
        using System.Text;
        using DevExpress.Mvvm;
        using PrilaDex.JPK_SF.ApplicationLayer.DTO;
        using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
        using System.Xml.XPath;
        using PrilaDex.JPK_SF.Interfaces.Services;
        using DevExpress.Spreadsheet;
        using PrilaDex.JPK_SF.Interfaces.DTO;
        using PrilaDex.JPK_SF.Interfaces.Repositories;
        using System.IO;
        using PrilaDex.JPK_SF.ApplicationLayer.Services;
        using PrilaDex.JPK_SF.Interfaces;
        using PrilaDex.JPK_SF.ApplicationLayer.ViewModel;
        using System.Linq;
        using ServicesRes = PrilaDex.JPK_SF.ApplicationLayer.Services.ServicesRes;
        
        namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
        {
            public partial class JPK_SF_EditorViewModel : INotifyPropertyChanged, IDisposable
            {
                /// <summary>
                /// Wraps the text, type and actions into a UserMessage and passes it to the other
                /// overload. With the defaults, this shows an information message with only an OK
                /// action.
                /// </summary>
                private UserResponse SendMessageToUser(string msg, MessageType type = MessageType.Information, PossibleActions pa = PossibleActions.OK)
                {
                    return SendMessageToUser(new UserMessage(msg, type, pa));
                }
        
                /// <summary>
                /// Import is available only while a document is loaded and no load is running.
                /// </summary>
                private bool CanExecuteImportXMLCommand()
                {
                    return xmlDoc != null && !LoadingData;
                }
        
                /// <summary>
                /// Returns the documentation of the first main element whose name matches exactly,
                /// or null when no element matches. It is passed as a delegate to the import dialog
                /// below.
                /// </summary>
                public string GetMainElementDescription(string elementName)
                {
                    return MainElements.Where(x => x.Name.Equals(elementName)).FirstOrDefault()?.InstElem.Documentation;
                }

                private void ImportXMLCommandExecuted()
                {
                    UpdateXmlElements();
                    // The dialog gets the description lookup and the document's creation
                    // parameters. A null result ends the command without touching the document.
                    JPK_SF_ImportSFParam importParams = uiService.ImportExternalJPK_SF(GetMainElementDescription, this.documentContext.CreationParameters);
                    if (importParams == null)
                        return;
                    // The target is set once, before either pass, so the test pass and the real
                    // import both work against the current document.
                    importParams.DocumentTarget = XmlDoc;
                    JPK_SF_EXImporter importer = new JPK_SF_EXImporter(nsmgr, MainElements, xmlGen);
                    // sprawdzenie czy eksportowany XML pasuje do struktury naszego programu
                    var notImportableElements = importer.ImportData(importParams, JPK_SF_EXImporter.ImportMode.TestOnly)
                        .Where(r => r.MessageType == JPK_SF_ImportSFResult.MessageTypeMode.ImportError)
                        .Select(s => s.ElementDescription).Distinct().ToList();
                    // ToList never returns null, so the real test is the count. Distinct makes an
                    // element that fails many times appear only once.
                    if (notImportableElements != null && notImportableElements.Count() > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Sprawozdanie posiada elementy które nie mogą zostać zaimportowane \r\n ze względu na inną strukturę XML tj: ");
                        sb.Append(Environment.NewLine);
                        // At most five descriptions are listed. For example, with eight failing
                        // elements only the first five are shown, and the prompt does not mention
                        // the rest.
                        for (int i = 0; i < 5 && i < notImportableElements.Count; i++)
                        {
                            sb.Append("- ");
                            sb.Append(notImportableElements[i]);
                            sb.Append(Environment.NewLine);
                        }
                        sb.Append("Czy chcesz kontynuować import?");

                        // Only a Yes answer runs the real import. Any other answer ends the
                        // command with no reload.
                        if (SendMessageToUser(sb.ToString(), MessageType.Question, PossibleActions.YesNo) == UserResponse.Yes)
                        {
                            // zaimportuj co się da
                            importer.ImportData(importParams, JPK_SF_EXImporter.ImportMode.ImportData);
                            // Once data is imported, the document counts as existing rather than
                            // new, and ReloadData refreshes the views from it. The other branch
                            // below does the same.
                            IsNewDocument = false;
                            ReloadData();
                        }
                    }
                    else
                    {
                        //wszystko pasuje, można zaimportować
                        importer.ImportData(importParams, JPK_SF_EXImporter.ImportMode.ImportData);
                        IsNewDocument = false;
                        ReloadData();
                    }
                }

                /// <summary>
                /// The workbook argument is not used. Availability follows the same rule as XML
                /// import.
                /// </summary>
                private bool CanExecuteImportCSVCommand(object workbook)
                {
                    return xmlDoc != null && !LoadingData;
                }

                private void ImportCSVCommandExecuted(object workbook)
                {
                    // The delegate is checked before the file dialog, so a missing hookup fails
                    // before the user picks a file.
                    if (this.CalculateFull == null)
                        throw new InvalidOperationException("Brak metody do obsługi przeliczenia formuł dla całego skoroszytu.");

                    // A null path means no file was chosen, and nothing else happens.
                    string fileName = JpkSFCsvReader.GetCsvFilePath(uiService);
                    if (fileName != null)
                    {
                        JpkSFCsvReader reader = new JpkSFCsvReader();
                        reader.ReadAll(fileName);
                        // Validation returns one message per problem. An empty array skips the
                        // prompt. Otherwise only a No answer stops the import.
                        string[] validationResult = reader.Validate(this.documentContext);
                        if (validationResult.Count() > 0)
                        {
                            string confirmMessage = string.Join(Environment.NewLine, validationResult);
                            confirmMessage += Environment.NewLine + Environment.NewLine + ServicesRes.ImportAreYouSure;
                            if (SendMessageToUser(confirmMessage, MessageType.Warning, PossibleActions.YesNo) == UserResponse.No) return;
                        }
                        //load company data from csv
                        if (reader.CompanyData != null)
                            foreach (ICompanyDataFormulaRepository repo in this.companyDataFormulaRepositories.Where(x => x != null && x is IExternalData<CompanyData>))
                                repo.SetData(reader.CompanyData);
                        //load balance data from csv
                        if (reader.BalanacePositions.Count > 0 || reader.ProfitLossPositions.Count > 0)
                        {
                            // Services are picked by their FinancialStatementType string and must
                            // also accept external data. Balance and profit-and-loss data are set
                            // together when either list has entries, so one of them may receive an
                            // empty list. Every matching service gets the same list.
                            foreach (ICalculateFinancialStatementService service in this.financialStatementServices.Where(x => x.FinancialStatementType == "BalanceSheet" && x is IExternalData<IEnumerable<FinancialStatementValue>>))
                                (service as IExternalData<IEnumerable<FinancialStatementValue>>).SetData(reader.BalanacePositions);
                            foreach (ICalculateFinancialStatementService service in this.financialStatementServices.Where(x => x.FinancialStatementType == "ProfitAndLoss" && x is IExternalData<IEnumerable<FinancialStatementValue>>))
                                (service as IExternalData<IEnumerable<FinancialStatementValue>>).SetData(reader.ProfitLossPositions);
                        }
                        //load cf data from csv
                        if (reader.CashFlowPositions.Count > 0)
                        {
                            // Cash flow and changes in equity are set only when their lists are
                            // non-empty; otherwise the services keep whatever data they already
                            // held.
                            foreach (ICalculateFinancialStatementService service in this.financialStatementServices.Where(x => x.FinancialStatementType == "CashFlow" && x is IExternalData<IEnumerable<FinancialStatementValue>>))
                                (service as IExternalData<IEnumerable<FinancialStatementValue>>).SetData(reader.CashFlowPositions);
                        }
                        //load ceinc data from csv
                        if (reader.ChangesInEquityPositions.Count > 0)
                        {
                            foreach (ICalculateFinancialStatementService service in this.financialStatementServices.Where(x => x.FinancialStatementType == "ChangesInEquity" && x is IExternalData<IEnumerable<FinancialStatementValue>>))
                                (service as IExternalData<IEnumerable<FinancialStatementValue>>).SetData(reader.ChangesInEquityPositions);
                        }

                        // Recalculation runs after all data has been set, so formulas see the
                        // imported values. It also runs when nothing was imported.
                        this.CalculateFull(workbook);

                        // This stays null when there is no company data or it is not an
                        // ImportedObject. In that case the message has no company-data line.
                        bool? companyDataImported = null;
                        if (reader.CompanyData != null && reader.CompanyData is ImportedObject) companyDataImported = (reader.CompanyData as ImportedObject).Imported;
                        string message = string.Format(ServicesRes.ImportFinished, Path.GetFileName(fileName));
                        if (companyDataImported != null) message += Environment.NewLine + ((reader.CompanyData as ImportedObject).Imported ? ServicesRes.CompanyDataImported : ServicesRes.CompanyDataNotImported);
                        // The whole message is replaced only when company data is known to be not
                        // imported and every position failed. For example, 0 of 40 positions with
                        // company data not imported gives NoDataImported. When the flag is null,
                        // the counts line is added even if no position was imported.
                        if (companyDataImported != null && !(bool)companyDataImported && reader.AllPositionsCount == reader.NotImportedPositionsCount)
                        {
                            message = ServicesRes.NoDataImported;
                        }
                        else
                        {
                            // For example, with AllPositionsCount 40 and NotImportedPositionsCount
                            // 3, the message reports 37 of 40.
                            message += Environment.NewLine + string.Format(ServicesRes.StatementPositionsImported, (reader.AllPositionsCount - reader.NotImportedPositionsCount), reader.AllPositionsCount);
                        }
                        if (reader.NotImportedPositionsCount > 0)
                        {
                            // The log goes next to the CSV and is named after it, with a local
                            // timestamp down to the second, as in data_yyyyMMddHHmmss.log. The
                            // warning is appended even when the message was replaced by
                            // NoDataImported.
                            var pathToLogFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".log");
                            reader.WriteNotImportedToLog(pathToLogFile);
                            message += Environment.NewLine + Environment.NewLine + string.Format(ServicesRes.StatementPositionsNotImportedWarning, pathToLogFile);
                        }

                        SendMessageToUser(message, MessageType.Information, PossibleActions.OK);
                    }
                }

                private void NewXMLCommandExecuted()
                {
                    try
                    {
                        // A null result from the creation dialog leaves the current document as it
                        // is.
                        JPK_SF_CreationResult jpk_sf_creationResult = uiService.CreateNewJPK_SF();
                        if (jpk_sf_creationResult == null) return;

                        // The third argument is true here and false when opening an existing file.
                        SetXmlXsdFilePaths(jpk_sf_creationResult.XMLFilePath, jpk_sf_creationResult.XSDFilePath, true);
                        LoadData();
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the dialog, the path setup or the loading is passed
                        // to HandleException instead of leaving the command.
                        HandleException(ex);
                    }
                }

                private bool CanExecuteNewXMLCommand()
                {
                    return !LoadingData;
                }
        
                private void ShowXMLPropertiesCommandExecuted()
                {
                    // Nothing is saved unless the dialog returns true.
                    if (uiService.ShowJPK_SFProperties(documentContext.CreationParameters))
                    {
                        documentContext.SaveContext();

                        // The null-conditional calls mean that without a config repository, only
                        // the document context is saved.
                        this.xmlConfigRepository?.SetObject<JPK_SF_CreationParameters>("/CreationParameters", documentContext.CreationParameters);
                        this.xmlConfigRepository?.SetObject<JPK_SF_PrintCustomOptions>("/PrintOptions", documentContext.PrintOptions);

                        // Tells bindings to re-read this property after the parameters are edited.
                        FirePropertyChanged("OptionalKwotaB1Remove");
                    }
                }

                private bool CanExecuteShowXMLPropertiesCommand()
                {
                    return xmlDoc != null && !LoadingData;
                }

                private void OpenXMLCommandExecuted()
                {
                    try
                    {
                        JPK_SF_EditingResult jpk_sf_editingResult = uiService.LoadExistingJPK_SF();
                        // Both paths must be non-empty. Otherwise the command quits before any
                        // state changes.
                        if (jpk_sf_editingResult == null
                            || String.IsNullOrEmpty(jpk_sf_editingResult.XMLFilePath) || String.IsNullOrEmpty(jpk_sf_editingResult.XSDFilePath))
                            return;

                        SetXmlXsdFilePaths(jpk_sf_editingResult.XMLFilePath, jpk_sf_editingResult.XSDFilePath, false);
                        LoadData();
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                }
        
                private bool CanExecuteOpenXMLCommand()
                {
                    return !LoadingData;
                }
        
                private bool CanExecuteReloadXMLCommand()
                {
                    // Reloading needs data that is already loaded.
                    return !LoadingData && IsDataLoaded;
                }
        
                private void ReloadXMLCommandExecuted()
                {
                    // Only OK reloads. LoadData then rereads the saved file, and unsaved edits in
                    // the editor are replaced.
                    if (SendMessageToUser("Program przywróci z pliku xml ostatnie zapisane dane.", MessageType.Warning, PossibleActions.OKCancel) == UserResponse.OK)
                    {
                        IsNewDocument = false;
                        LoadData();
                    }
                }

                public IEnumerable<XElemRow> AttachmentsXElemRows(MainElementData mainElementData)
                {
                    // Selects the element at the main element's XPath with the namespace manager
                    // and lets its Attachments build rows from it. This needs a loaded xmlDoc, and
                    // a non-matching XPath passes null on.
                    return mainElementData.Attachments.XElemRows(xmlDoc.XPathSelectElement(mainElementData.XPath, nsmgr));
                }
            }
        }
