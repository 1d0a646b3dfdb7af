/*
 * Command handlers and helpers of the JPK_SF editor view model that move edited table data into
 * the report's XDocument, then validate, save or convert it, or switch an xs:choice. Most handlers
 * first call UpdateXmlElements so the document reflects the data tables before it is read. Saving
 * runs in a fixed order: prepare data, push rows, drop empty optional elements, validate, store
 * formulas, optionally strip KwotaB1 elements, write the file, then restore them. Exceptions
 * inside the command handlers go to HandleException instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using DevExpress.Spreadsheet;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    public partial class JPK_SF_EditorViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Sekcja formuł elementu w pliku konfiguracyjnym
        /// </summary>
        private const string DATA_SECTION = "Data";

        /// <summary>
        /// Atrybut formuły w pliku konfiguracyjnym
        /// </summary>
        private const string FORMULA_ATTR = "Formula";

        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Przestrzenie nazw schematu sprawozdania (klucz: prefiks)
        /// </summary>
        protected Dictionary<string, NamespaceDetails> NamespaceSchemaList
        {
            get
            {
                // Null when no document is loaded, in which case no namespace is marked mandatory.
                var rootNamespace = xmlDoc?.Root?.Name.NamespaceName;
                // Grouping by URI lists a namespace declared under several prefixes once, keyed by
                // its first prefix; two different URIs with the same first prefix would make
                // ToDictionary throw. Returns null when xmlGen is null.
                return xmlGen?.Namespaces
                    .GroupBy(q => q.Namespace)
                    .ToDictionary(g => g.First().Name, g => new NamespaceDetails { Namespace = g.Key, IsMandatory = g.Key == rootNamespace });
            }
        }

        private void GetCommonUINamesMap()
        {
            // Reset first, so a missing map leaves an empty dictionary instead of names from a
            // previous load.
            CommonUINamesSingleElements = new Dictionary<string, string>();
            var map = schemaNamesMapRepository?.GetCommonUINamesMap();
            // Otherwise entries are ordered with MainTitle true first, so a later non-title entry
            // for the same schema name overwrites the title name.
            if (map?.SingleElements == null)
                return;

            // nazwy tytułów głównych tylko gdy brak nazwy pojedynczego elementu
            foreach (var element in map.SingleElements.OrderByDescending(s => s.MainTitle))
                CommonUINamesSingleElements[element.SchemaElementName] = element.UIElementName;
        }

        /// <summary>
        /// Przeniesienie danych z tabel danych do dokumentu Xml sprawozdania
        /// </summary>
        private void UpdateXmlElements()
        {
            // Edits live in the data tables until pushed here, so this must run before anything
            // reads xmlDoc.
            foreach (var mainElement in mainElements)
                PushRowsDataToXML(mainElement);
        }

        private bool CanExecuteSaveXMLCommand()
        {
            return !LoadingData && IsDataLoaded && xmlDoc != null;
        }

        private void SaveXMLCommandExecuted()
        {
            try
            {
                OnPrepeareDataToSave();
                UpdateXmlElements();
                // Empty optional elements are removed before validation, so the schema checks the
                // document as it will be written.
                RemoveEmptyOptionalElements();
                // A failed validation ends the save without storing formulas or writing the file.
                if (!ValidateXML())
                    return;

                SaveFormulas();

                // removedKwotaB1 stays null when no creation parameters exist or the option is
                // off.
                var removedKwotaB1 = documentContext.CreationParameters?.OptionalKwotaB1Remove ?? false
                    ? RemoveOptionalKwotaB1Elements()
                    : null;
                try
                {
                    // Restoring in finally puts the stripped elements back even if Save throws, so
                    // the in-memory document keeps them for further editing.
                    xmlDoc.Save(xmlFilePath);
                }
                finally
                {
                    RestoreOptionalKwotaB1Elements(removedKwotaB1);
                }
                // Reached only after a successful write.
                IsNewDocument = false;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private bool CanExecuteValidateWithXsdCommand()
        {
            return !LoadingData && IsDataLoaded && xmlDoc != null;
        }

        private void ValidateWithXsdCommandExecuted(Action validation, string waitIndicatorText)
        {
            WaitIndicatorText = waitIndicatorText;
            ShowWaitIndicator = true;
            try
            {
                validation();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                // Hidden in finally, so the indicator closes even when validation throws.
                ShowWaitIndicator = false;
            }
        }

        /// <summary>
        /// Walidacja całego dokumentu schematem XSD; wyniki w zdarzeniu XmlValidated
        /// </summary>
        private void _ValidationWithXsdImplementation()
        {
            UpdateXmlElements();
            xmlValidationResults.Clear();
            xmlValidationResults.Accepted = false;
            // Each run starts from empty results and cleared flags; this path is not marked as
            // pre-save validation.
            xmlValidationResults.BeforeSaveValidation = false;
            validationErrorsCount = 0;
            isValidationError = false;

            // Throws on the first character not allowed in XML, which ends the run before the
            // schema pass.
            ValidateIncorrectCharacters();
            xmlDoc.Validate(schemaSet, (sender, e) =>
            {
                // Every event is counted and errors are flagged even once the list is full, so the
                // totals stay right while at most maxValidationErrors results are kept.
                validationErrorsCount++;
                isValidationError |= e.Severity == XmlSeverityType.Error;
                if (xmlValidationResults.Count >= maxValidationErrors)
                    return;

                // Attribute errors are attached to the owning element so they can be mapped to a
                // table row.
                var element = sender as XElement ?? (sender as XAttribute)?.Parent;
                // Null when no row of any main element holds this XElement; the result is still
                // recorded.
                var mainElement = mainElements.FirstOrDefault(me => me.XRows.Any(r => r.XElem == element));
                xmlValidationResults.Add(new XmlValidationResult
                {
                    ValidationEventResult = e,
                    MainElementData = mainElement,
                    XElementRow = mainElement?.XRows.FirstOrDefault(r => r.XElem == element)
                });
            });

            // Warnings alone also go to XmlValidated; only with no results at all is the user told
            // the document matches the XSD.
            if (xmlValidationResults.Any())
                XmlValidated?.Invoke(this, xmlValidationResults);
            else
                SendMessageToUser("e-Sprawozdanie jest zgodne ze schematem XSD.", MessageType.Information, PossibleActions.OK);
        }

        /// <summary>
        /// Sprawdza, czy wartości elementów nie zawierają znaków niedozwolonych w XML
        /// </summary>
        private void ValidateIncorrectCharacters()
        {
            // Only leaf elements are checked; attribute values are not.
            foreach (var element in xmlDoc.Descendants().Where(e => !e.HasElements))
            {
                // Surrogate halves are skipped because IsXmlChar rejects them one by one; Cast to
                // char? lets FirstOrDefault return null when all pass, so a NUL character (code 0)
                // is still reported.
                var incorrect = element.Value.Where(c => !XmlConvert.IsXmlChar(c) && !char.IsSurrogate(c)).Cast<char?>().FirstOrDefault();
                if (incorrect != null)
                    throw new XmlSchemaValidationException(string.Format("Element '{0}' zawiera niedozwolony znak (kod {1}).", element.Name.LocalName, (int)incorrect));
            }
        }

        /// <summary>
        /// Konwersja sprawozdania do najnowszej wersji schematu, zapis i ponowne wczytanie
        /// </summary>
        private void ConvertAndSaveXMLCommandExecuted()
        {
            try
            {
                if (xmlDoc == null || LoadingData)
                    return;

                UpdateXmlElements();
                var converted = reportConversionService.Convert(xmlDoc);
                // Null from the conversion service leaves the file untouched.
                if (converted == null)
                {
                    SendMessageToUser("Brak konwersji sprawozdania do nowszej wersji schematu.", MessageType.Information, PossibleActions.OK);
                    return;
                }

                // The converted document overwrites the original file, the XSD path is chosen from
                // the converted content, and LoadData rebuilds the editor.
                converted.Save(xmlFilePath);
                var schemaDirectoryPath = schemaRepository.GetSchemaDirectoryPathForJpkReport(xmlFilePath);
                SetXmlXsdFilePaths(xmlFilePath, schemaUseService.GetXmlSchemaPath(converted, schemaDirectoryPath), false);
                LoadData();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Zmiana wyboru (xs:choice) w komórce; parametry: komórka arkusza i wybrany element
        /// </summary>
        private void ChoiceSelectorChangedCommandExecuted(object parameters)
        {
            try
            {
                // Expects at least two items: the sheet cell, then a ChoiceElement or a value
                // whose text equals a choice name.
                var args = ((IEnumerable<object>)parameters).ToList();
                var cell = args[0] as Cell;
                var cellInfo = cell?.Tag as CellInfo;
                var choiceParent = cellInfo?.ChoiceParent;
                var mainElement = GetSelectedData(cell);
                if (choiceParent == null || mainElement == null)
                    return;

                var choice = args[1] as ChoiceElement
                    ?? choiceParent.ChoiceElements.Concat(choiceParent.ChoiceSequenceElements).FirstOrDefault(c => c.Name == args[1].ToString());
                // Re-selecting the current choice does nothing.
                if (choice == null || choice.Selected)
                    return;

                // A sequence choice within a parent holding sequences adds a new row; any other
                // choice replaces the row's element in place.
                if (choice.IsSequenceElement && choiceParent.IsContainSequenceElements)
                {
                    AddNewSequenceChoiceRow(cell, choice.InstElem);
                }
                else
                {
                    // First throws when no row of the main element is bound to the cell's DataRow;
                    // the exception reaches HandleException.
                    var xRow = mainElement.XRows.First(x => x.DataRow == cellInfo.DataRow);
                    // Table edits are pushed first so the rest of the document keeps them through
                    // the replacement and reload.
                    UpdateXmlElements();
                    // The old element and all values under it are discarded in favour of the
                    // generated element for the chosen InstanceElement.
                    xRow.XElem.ReplaceWith(XElement.Parse(xmlGen.GetElementXMLText(choice.InstElem)));
                    ReloadData();
                }

                // Only ChoiceElements have their flags updated; entries of ChoiceSequenceElements
                // keep their Selected value.
                foreach (var choiceElement in choiceParent.ChoiceElements)
                    choiceElement.Selected = choiceElement == choice;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated calls no-ops.
            if (!disposedValue)
            {
                // Managed members are released only on the Dispose() path, not from a finalizer.
                if (disposing)
                {
                    xmlGen?.Dispose();
                    configRepositoryCache?.CloseAll();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
