/*
 * Builds the JPK_SF services by hand, opens an existing statement through the editor view model
 * the way the editor window would, changes one amount in the Bilans tab, saves, and reads the file
 * back to show the stored value. View stands in for the window's dialogs. LoadExistingJPK_SF hands
 * over the prepared statement, and every other dialog returns null, false or nothing. The order
 * matters: the synchronization context is set before the editor is created. The method then waits
 * for loading to finish before reading MainElements. Only after that does it edit a row and save.
 */
using PrilaDex.JPK_SF.ApplicationLayer.Repositories;
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using PrilaDex.JPK_SF.ApplicationLayer.ViewModel;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace JpkSfExample
{
    /// <summary>
    /// Opens a statement in the editor view model (as the editor window does), sets one amount, saves it and prints the saved value.
    /// </summary>
    public static class EditorExample
    {
        public static void Run(string xmlFilePath)
        {
            // The services form one dependency chain and are built once. The same instances are
            // handed to the editor, so all of them share the same configuration cache and schema
            // repositories.
            var reports = new JPK_SF_ReportsRepository();
            var schemaSetSource = new SchemaSetSource();
            var schemas = new JPK_SFVersionedSchemaRepository(new JPK_SFSchemaRepository(), reports);
            var configs = new XmlConfigRepositoryCache(schemas);
            var redirection = new XmlConfigRedirectionService(configs);
            var namespaceConverter = new JPK_SF_NamespaceConverter(schemaSetSource);
            var documentContext = new JPK_SF_DocumentContext(configs, namespaceConverter);
            var namesMap = new JPK_SFSchemaNamesMapRepository(configs, schemas);
            var schemaUse = new JPK_SFSchemaUseService(schemas, schemaSetSource, documentContext, namesMap, configs, redirection);
            var conversion = new JPK_SF_ReportConversionService(reports, schemas, schemaUse);
            // The XSD path comes from the statement's own content and the schema directory for
            // that report. XDocument.Load throws if no file exists at xmlFilePath, so the example
            // fails here, before any editor is created.
            var view = new View { Statement = new JPK_SF_EditingResult { XMLFilePath = xmlFilePath, XSDFilePath = schemaUse.GetXmlSchemaPath(XDocument.Load(xmlFilePath), schemas.GetSchemaDirectoryPathForJpkReport(xmlFilePath)) } };

            // the editor loads in the background and finishes on the window's synchronization context
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // The view object is passed twice, as the dialog service and as the work context. One
            // dependency is null, and the formula repositories and financial-statement calculators
            // are empty arrays. The using block disposes the editor once saving and the read-back
            // are done.
            using (var editor = new JPK_SF_EditorViewModel(view, documentContext, configs, schemaSetSource, redirection, null,
                new ICompanyDataFormulaRepository[0], new ICalculateFinancialStatementService[0], view, conversion, schemaUse, schemas, reports, namespaceConverter, namesMap))
            {
                editor.Error += (s, e) => Console.WriteLine("Editor error: " + e.GetException().Message);
                // Every message is printed and answered Yes, so any question the editor raises
                // while opening or saving goes ahead without a prompt.
                editor.UserMessage += (s, e) => { Console.WriteLine($"[{e.Message.Type}] {e.Message.Message}"); e.UserResponse = UserResponse.Yes; };
                editor.GetAllFormulas = () => new Dictionary<string, string>();

                editor.OpenXMLCommand.Execute(null);
                // SpinUntil gives up after 30000 ms and returns false. A timeout, or a load that
                // leaves XmlDoc null, throws here, and Main prints the exception and returns exit
                // code 1.
                if (!SpinWait.SpinUntil(() => !editor.LoadingData && editor.IsDataLoaded, 30000) || editor.XmlDoc == null)
                    throw new InvalidOperationException("Editor: the statement " + xmlFilePath + " was not loaded");
                Console.WriteLine($"Editor: opened {editor.xmlFilePath}, tabs: {string.Join(", ", editor.MainElements.Select(m => m.Name))}");

                // First throws InvalidOperationException if there is no tab named Bilans or no row
                // named Aktywa_A.
                var bilans = editor.MainElements.First(m => m.Name == "Bilans");
                var row = bilans.XRows.First(x => x.Name == "Aktywa_A").DataRow;
                row["KwotaA"] = 12500.5;
                editor.SaveXMLCommand.Execute(null);

                // The saved file is read again from disk instead of using the in-memory document,
                // so the printed value is what saving actually wrote. Elements are matched by
                // local name so that the document's namespace does not matter.
                var saved = XDocument.Load(editor.xmlFilePath).Descendants().First(e => e.Name.LocalName == "Aktywa_A").Elements().First(e => e.Name.LocalName == "KwotaA");
                Console.WriteLine($"Editor: set Bilans / Aktywa_A / KwotaA to {row["KwotaA"]}, saved value: {saved.Value}");
            }
        }

        /// <summary>The editor window's dialogs: here only the choice of the statement to open</summary>
        private class View : IJPK_SFEditorUIService, IJPK_SFEditorWorkContext
        {
            /// <summary>
            /// Must be set before the editor opens, because LoadExistingJPK_SF returns this
            /// instance as it is.
            /// </summary>
            public JPK_SF_EditingResult Statement;
            /// <summary>
            /// False keeps the editor from fetching FK data.
            /// </summary>
            public bool FetchingFKDataAllowed => false;
            public JPK_SF_EditingResult LoadExistingJPK_SF() => Statement;
            /// <summary>
            /// No file dialogs are shown: both open and save answer null, as if the user had
            /// cancelled.
            /// </summary>
            public string OpenFile(string filter, string defaultExt) => null;
            public string SaveFile(string filter, string defaultExt, string fileName) => null;
            public JPK_SF_CreationResult CreateNewJPK_SF() => null;
            public JPK_SF_ImportSFParam ImportExternalJPK_SF(Func<string, string> getMainElementDescription, JPK_SF_CreationParameters creationParameters) => null;
            public bool ShowJPK_SFProperties(JPK_SF_CreationParameters creationParameters) => false;
            public IEnumerable<JPK_SF_Attachment> SelectAttachments(bool multiselect) => null;
            public void PreviewAttachment(JPK_SF_Attachment attachment) { }
        }
    }
}
