/*
 * Loads a report XML document and its XSD schema, then builds the list of main data elements that
 * the editor shows as tables. LoadData and ReloadData each start a background task and guard it
 * with the LoadingData flag under loadingDataLock; a continuation on the caller's synchronization
 * context clears that flag when the task ends. A first load goes through the document context, the
 * XML file, the schema path, the config repositories, the XML generator and then the main
 * elements, in that order. A reload reuses the schema, generator and config repositories and only
 * rebuilds the main elements and their rows. Config lookups go through the redirection service,
 * which can swap both the repository and the element path used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.Extensions;
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
using PrilaDex.JPK_SF.Interfaces;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    /// <summary>
    /// Zawiera logikę aplikacji. Dane wyeksponowane do WPF'a i kotrolek wspomagających.
    /// Po informację o obsługiwanych poleceniach patrz JPK_SF_EditorViewModel_Commands.cs
    /// Informacje o związkach z kontrolkami i innymi częściami aplikacji - JPK_SF_EditorViewModel_Presentation.cs
    /// Po informację o wywołaniu walidacji pliku raportu JPK_SF programem Sage Raportów Urzędowych - JPK_SF_EditorViewModel_SageNative.cs
    /// </summary>
    public partial class JPK_SF_EditorViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        protected IJPK_SFEditorUIService uiService;
        protected IJPK_SF_PrintService printService;
        protected IJPK_SF_DocumentContext documentContext;
        protected IXmlConfigRepositoryCache configRepositoryCache;
        protected ISchemaSetSource schemaSetSource;
        protected IXmlConfigRedirectionService xmlConfigRedirectionService;
        protected IJPK_SF_LRUFileService lruFileService;
        protected ICompanyDataFormulaRepository[] companyDataFormulaRepositories;
        protected ICalculateFinancialStatementService[] financialStatementServices;
        protected IJPK_SFEditorWorkContext workContext;
        protected IJPK_SF_ReportConversionService reportConversionService;
        protected IJPK_SFSchemaUseService schemaUseService;
        protected IJPK_SFVersionedSchemaRepository schemaRepository;
        /// <summary>
        /// Supplies the schema version shown by the version property.
        /// </summary>
        private readonly IJPK_SF_ReportsRepository reportsRepository;
        protected JPK_SF_NamespaceConverter namespaceConverter;
        protected IJPK_SFSchemaNamesMapRepository schemaNamesMapRepository;

        /// <summary>
        /// Filled by LoadXsdSchema from schemaSetSource for the current xsdFilePath; replaced on
        /// every full load.
        /// </summary>
        private XmlSchemaSet schemaSet;
        /// <summary>
        /// Built from the generator's namespaces after each schema load; FetchMainElements uses it
        /// to resolve prefixed XPath queries against xmlDoc.
        /// </summary>
        private XmlNamespaceManager nsmgr;
        private XMLGenerator.XmlGenerator xmlGen;
        protected XDocument xmlDoc;
        private Dictionary<string, string> CommonUINamesSingleElements;
        protected IXMLConfigRepository xmlConfigRepository;
        protected IXMLConfigRepository xsdConfigRepository;
        private XmlGeneratorParams xmlGenParams;
        private AdditionalConfigurationComponents additionalConfigurationComponents;
        private SequenceElement sequenceElement;
        private string waitIndicatorText;
        private bool showWaitIndicator;
        private bool loadingData;
        /// <summary>
        /// Set only while AddRowsToMainElements works on one main element, and null between
        /// elements.
        /// </summary>
        private MainElementData currMainElement;
        protected int validationErrorsCount;
        protected bool isValidationError;
        private MainElementData validatingMainElement;
        private XElemRow validatingXRow;
        private bool disposedValue;

        /// <summary>
        /// When false, PrepeareXMLConfigsRepositories leaves xmlConfigRepository null, so print
        /// options and row loading get no report-level config.
        /// </summary>
        protected bool hasXmlConfig = true;
        /// <summary>
        /// Guards the check-and-set of LoadingData so two callers cannot both start a load task.
        /// </summary>
        private object loadingDataLock = new object();
        protected readonly int maxValidationErrors = 1000;
        protected XmlValidationResults xmlValidationResults = new XmlValidationResults();

        #endregion

        public JPK_SF_EditorViewModel(IJPK_SFEditorUIService uiService, IJPK_SF_DocumentContext documentContext, IXmlConfigRepositoryCache configRepositoryCache, ISchemaSetSource schemaSetSource, IXmlConfigRedirectionService xmlConfigRedirectionService, IJPK_SF_LRUFileService lruFileService, ICompanyDataFormulaRepository[] companyDataFormulaRepositories, ICalculateFinancialStatementService[] financialStatementServices, IJPK_SFEditorWorkContext workContext, IJPK_SF_ReportConversionService reportConversionService, IJPK_SFSchemaUseService schemaUseService, IJPK_SFVersionedSchemaRepository schemaRepository, IJPK_SF_ReportsRepository reportsRepository, JPK_SF_NamespaceConverter namespaceConverter, IJPK_SFSchemaNamesMapRepository schemaNamesMapRepository)
        {
            this.uiService = uiService;
            this.documentContext = documentContext;
            this.configRepositoryCache = configRepositoryCache;
            this.schemaSetSource = schemaSetSource;
            this.xmlConfigRedirectionService = xmlConfigRedirectionService;
            this.lruFileService = lruFileService;
            this.companyDataFormulaRepositories = companyDataFormulaRepositories;
            this.financialStatementServices = financialStatementServices;
            this.workContext = workContext;
            this.reportConversionService = reportConversionService;
            this.schemaUseService = schemaUseService;
            this.schemaRepository = schemaRepository;
            this.reportsRepository = reportsRepository;
            this.namespaceConverter = namespaceConverter;
            this.schemaNamesMapRepository = schemaNamesMapRepository;
            // Commands must exist before LoadingData is first set, because its setter casts
            // ReloadXMLCommand and SaveXMLCommand and raises their CanExecuteChanged.
            CreateCommands();
            GetCommonUINamesMap();
        }

        #region Data properties

        private List<MainElementData> mainElements = new List<MainElementData>();
        /// <summary>
        /// Główne kategorie deklaracji JPK. 
        /// </summary>
        public List<MainElementData> MainElements
        {
            get { return mainElements; }
        }

        /// <summary>
        /// Załadowany schemat sprawozdania
        /// </summary>
        protected XmlSchemaSet SchemaSet
        {
            get { return schemaSet; }
        }

        /// <summary>
        /// Manager obsługi namespaces dla schematu sprawozdania
        /// </summary>
        protected XmlNamespaceManager NamespaceManager
        {
            get { return nsmgr; }
        }

        /// <summary>
        /// Generator dokumentu Xml sprawozdania
        /// </summary>
        protected XMLGenerator.XmlGenerator XGenerator
        {
            get { return xmlGen; }
        }

        /// <summary>
        /// Załadowany dokument sprawozdania
        /// </summary>
        public XDocument XmlDoc
        {
            get { return xmlDoc; }
        }

        /// <summary>
        /// Parametry dla generatora dokumentu Xml sprawozdania
        /// </summary>
        protected XmlGeneratorParams XmlGenParams
        {
            get { return xmlGenParams; }
        }

        /// <summary>
        /// Dodatkowe parametry konfiguarcji w plikach XSD
        /// </summary>
        public AdditionalConfigurationComponents AdditionalConfigurationComponents
        {
            get { return additionalConfigurationComponents; }
        }

        /// <summary>
        /// Czy można zmieniać dane w tabeli danych (zawsze true). Dla innej wartości nie można modyfikować danych.
        /// </summary>
        public bool ReadOnly { get; protected set; }

        /// <summary>
        /// Serwisy do obliczania wartości pól raportu
        /// </summary>
        public ICalculateFinancialStatementService[] CalculateFinancialStatementServices { get { return financialStatementServices; } }

        /// <summary>
        /// Serwisy bazujące na Repozytorium Danych obliczające wartości div dla wartości w tabeli danych
        /// </summary>
        public ICompanyDataFormulaRepository[] CalculateCompanyDataRepositories { get { return companyDataFormulaRepositories; } }

        /// <summary>
        /// Zamknięcie edytora bieżącej komórki. Do wypełnienia przez kod zewnętrzny.
        /// </summary>
        public Action CloseCurrentCellEditor { get; set; }

        /// <summary>
        /// Utworzenie danych wiersza
        /// </summary>
        public event CreatedRowDataEvent RowDataCreated;

        /// <summary>
        /// Usuwanie danych wiersza
        /// </summary>
        public event DeletingRowDataEvent RowDataDeleting;

        /// <summary>
        /// Wstawianie elementu
        /// </summary>
        public event InsertingElementEvent ElementInserting;

        /// <summary>
        /// Tekst wskaźnika oczekiwania
        /// </summary>
        public string WaitIndicatorText
        {
            get { return waitIndicatorText; }
            set
            {
                waitIndicatorText = value;
                // The string passed must match the property name exactly, or WPF bindings to it
                // will not refresh.
                FirePropertyChanged("WaitIndicatorText");
            }
        }

        /// <summary>
        /// Czy pokazywać wskaźnik oczekiwania
        /// </summary>
        public bool ShowWaitIndicator
        {
            get { return showWaitIndicator; }
            set
            {
                showWaitIndicator = value;
                FirePropertyChanged("ShowWaitIndicator");
            }
        }

        /// <summary>
        /// Czy stosować konwencję typów JPK_SF
        /// </summary>
        public bool JpkSFTypesConvention { get; set; } = true;

        #endregion

        #region Document Paths

        /// <summary>
        /// Workbook pliku XSD (elementy konfiguracyjne)
        /// </summary>
        public string xsdFilePath { get; protected set; }

        /// <summary>
        /// Workbook pliku XML (elementy danych)
        /// </summary>
        public string xmlFilePath { get; protected set; }

        /// <summary>
        /// Wersja schematu sprawozdania
        /// </summary>
        public string version
        {
            get
            {
                // Returns an empty string while no document is loaded or a load task is running,
                // and null when the repository finds no report identifier in the document.
                if (XmlDoc == null || LoadingData) return string.Empty;
                var ident = reportsRepository.GetJpkReportIdent(XmlDoc);
                return ident?.WersjaSchemy;
            }
        }

        /// <summary>
        /// Czy raport jest już w najnowszej dostępnej wersji?
        /// </summary>
        public bool IsVersionActual
        {
            get
            {
                return reportConversionService.IsReportInHighestAvailableVersion(xmlDoc);
            }
        }

        /// <summary>
        /// Czy raport może zostać skonwertowany do najnowszej dostępnej wersji?
        /// </summary>
        public bool IsConversionAvailable
        {
            get
            {
                return reportConversionService.IsConversionAvailable(xmlDoc);
            }
        }

        /// <summary>
        /// Ustal ścieżki plików XSD i plików sprawozdania
        /// </summary>
        public void SetXmlXsdFilePaths(string xmlFilePath, string xsdFilePath, bool isNewDocument)
        {
            // Only stores the values; nothing is checked on disk until
            // VerifyXmlAndXsdFilesAreSupplied runs.
            this.xmlFilePath = xmlFilePath;
            this.xsdFilePath = xsdFilePath;
            IsNewDocument = isNewDocument;
        }

        /// <summary>
        /// Czy ścieżki plików XSD i XML sprawozdania zostały ustalone
        /// </summary>
        public bool AreXmlAndXsdFilesSupplied()
        {
            // Checks only that both paths are non-empty, not that the files exist.
            if (string.IsNullOrEmpty(xsdFilePath) || string.IsNullOrEmpty(xmlFilePath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pobierz z linii komend ścieżki do plików XSD i XML
        /// </summary>
	    public bool FetchXmlAndXsdFilePathsFromArgs()
        {
            // Reads the command line only when at least one path is still missing; when exactly
            // one is missing, a matching argument can also overwrite the path that was already
            // set.
            if (string.IsNullOrEmpty(xmlFilePath) || string.IsNullOrEmpty(xsdFilePath))
            {
                string[] args = System.Environment.GetCommandLineArgs();

                // arg[0] is the full path of your .exe
                // you can loop from 1 to args.Length to get your extra arguments
                for (int i = 0; i < args.Length; i++)
                {
                    // Every argument is tested by its ending, and a later match overrides an
                    // earlier one. For example, with arguments "a.xml b.xml" the XML path ends as
                    // b.xml. The test is case-sensitive, so "REPORT.XML" is not taken.
                    string arg = args[i];
                    if (arg.EndsWith(".xsd")) xsdFilePath = args[i];
                    if (arg.EndsWith(".xml")) xmlFilePath = args[i];
                }

                // For example, a command line holding only "report.xml" sets the XML path but
                // returns false, because the XSD path stays empty.
                if (string.IsNullOrEmpty(xsdFilePath))
                    return false;
                if (string.IsNullOrEmpty(xmlFilePath))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Weryfikuj, czy wymagane ścieżki do plików XSD i XML zostały przekazane i czy pliki fizycznie istnieją
        /// </summary>
	    protected virtual void VerifyXmlAndXsdFilesAreSupplied()
        {
            // Checks run in a fixed order: XSD path, XML path, XSD file on disk, XML file on disk.
            // Only the first failure is reported, as a plain Exception with a Polish message.
            if (string.IsNullOrEmpty(xsdFilePath))
                throw new Exception("Nieobsługiwany schemat sprawozdania lub brak parametru z nazwą pliku XSD");

            if (string.IsNullOrEmpty(xmlFilePath))
                throw new Exception("Brak parametru z nazwą pliku XML");

            if (!File.Exists(xsdFilePath))
                throw new Exception(string.Format("Brak pliku {0}", xsdFilePath));

            if (!File.Exists(xmlFilePath))
                throw new Exception(string.Format("Brak pliku {0}", xmlFilePath));
        }

        #endregion

        #region Loading Data

        /// <summary>
        /// Czy trwa wczytywanie danych?
        /// </summary>
        public bool LoadingData
        {
            get { return loadingData; }
            protected set
            {
                // Raising CanExecuteChanged makes the UI re-query the reload and save commands, so
                // they follow this flag. The cast fails if those commands are not DevExpress
                // DelegateCommand instances.
                loadingData = value;
                FirePropertyChanged("LoadingData");
                ((DevExpress.Mvvm.DelegateCommand)ReloadXMLCommand).RaiseCanExecuteChanged();
                ((DevExpress.Mvvm.DelegateCommand)SaveXMLCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Czy wszystkie dane zostały wczytane?
        /// </summary>
        public bool IsDataLoaded
        {
            get;
            protected set;
        }

        /// <summary>
        /// Czy plik to nowy dokument?
        /// </summary>
        public bool IsNewDocument { get; set; }

        /// <summary>
        /// Ładuj pliki i ich elementy
        /// </summary>
        public void LoadData()
        {

            // Runs on the calling thread before the background load starts, so a bad or missing
            // file throws here to the caller, not inside the task.
            WaitIndicatorText = "Ładowanie definicji";
            FetchXmlAndXsdFilePathsFromArgs();
            // bez ścieżki schematu pliki są weryfikowane po odnalezieniu schematu sprawozdania (LoadXmlDoc)
            if (!string.IsNullOrEmpty(xsdFilePath))
                VerifyXmlAndXsdFilesAreSupplied();
            // The Task returned by LoadMainElementsDataAsync is not kept; if a load is already
            // running, the call does nothing.
            mainElements.Clear();
            LoadMainElementsDataAsync();
        }

        /// <summary>
        /// Ładuj pliki i ich elementy
        /// </summary>
        public Task ReloadData()
        {
            // ReloadData skips LoadXsdSchema and PrepeareXMLConfigsRepositories, so it relies on
            // xmlGen, nsmgr and the config repositories left by an earlier full load.
            mainElements.Clear();

            // Returns null instead of a Task when a load is already in progress, so callers must
            // check for null before awaiting.
            lock (loadingDataLock)
            {
                if (LoadingData) return null;
                LoadingData = true;
                IsDataLoaded = false;
            }

            // The task is created unstarted so the continuation can be attached before any work
            // runs.
            var task = new Task(() => { ReloadMainElementsData(); });
            // FromCurrentSynchronizationContext captures the caller's context, so ReloadData must
            // be called from a thread that has one, such as the WPF UI thread; otherwise it throws
            // InvalidOperationException.
            task.ContinueWith(ReloadMainElementsDataFinshed, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

            task.Start();

            return task;
        }

        private void ReloadMainElementsData()
        {
            try
            {
                // Rebuilds the main elements against the existing generator and does not run the
                // optional KwotaB1 removal, so the file on disk is not rewritten.
                FetchMainElements(false, false);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // After a failure every cached config repository is closed, so the next load
                // re-reads the configuration from disk.
                configRepositoryCache.CloseAll();
            }
        }

        private void ReloadMainElementsDataFinshed(Task t)
        {
            // Runs on the captured context whether the task succeeded or a caught exception ended
            // it, so IsDataLoaded becomes true in both cases.
            LoadingData = false;
            IsDataLoaded = true;

            OnReloadActionEnd();
        }

        /// <summary>
        /// Zakończenie akcji do przeładowywania danych w tabeli danych
        /// </summary>
        public event EventHandler ReloadActionEnd;

        private void OnReloadActionEnd()
        {
            // Subscribers are told the reload finished only after LoadingData was cleared, so the
            // commands are already enabled again when they run.
            if (ReloadActionEnd != null) 
                ReloadActionEnd(this, EventArgs.Empty);
        }

        private void LoadMainElementsDataFinshed(Task t)
        {
            // Unlike the reload continuation, this one raises no ReloadActionEnd event.
            LoadingData = false;
            IsDataLoaded = true;
        }

        /// <summary>
        /// Rozpoczęcie wczytywania danych
        /// </summary>
        protected Task LoadMainElementsDataAsync()
        {
            // Same guard as in ReloadData, but IsDataLoaded is not reset here.
            lock (loadingDataLock)
            {
                if (LoadingData) return null;
                LoadingData = true;
            }

            // The same pattern as ReloadData: an unstarted task, a continuation on the captured
            // context, then Start.
            var task = new Task(() => { LoadMainElementsData(); });
            task.ContinueWith(LoadMainElementsDataFinshed, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

            task.Start();
            return task;
        }

        /// <summary>
        /// Załadowanie pliku Xml sprawozdania i inicjalizacja ścieżek xsd i xml
        /// </summary>
		private XDocument LoadXmlDoc()
        {
            XDocument result = XDocument.Load(xmlFilePath);

            // niektóre pliki sprawozdań mogą nie mieć odniesienia do pliku schematu XSD
            // wtedy trzeba załadować plik xsd z tego samego folderu w którym jest plik xml
            if (string.IsNullOrEmpty(xsdFilePath))
            {
                // When no XSD path is known yet, the schema directory is chosen for this XML file
                // and the schema service picks the schema file for the loaded document. The paths
                // are verified only after that.
                var schemaDirectoryPath = schemaRepository
                    .GetSchemaDirectoryPathForJpkReport(xmlFilePath);

                xsdFilePath = schemaUseService
                    .GetXmlSchemaPath(result, schemaDirectoryPath);

                VerifyXmlAndXsdFilesAreSupplied();
            }

            // Runs on every load, whether the XSD path was given or found, so the returned
            // document is always prepared against the final pair of paths.
            namespaceConverter.PreapeareXmlDoc(result, xmlFilePath, xsdFilePath);
            return result;
        }

        /// <summary>
        /// Ładowanie danych w tle
        /// </summary>
        private void LoadMainElementsData()
        {
            try
            {
                // The order matters: LoadXmlDoc may set xsdFilePath,
                // PrepeareXMLConfigsRepositories needs both paths, and FetchMainElements needs the
                // config repositories and generator parameters.
                documentContext.LoadContext(xmlFilePath);
                xmlDoc = LoadXmlDoc();
                PrepeareXMLConfigsRepositories();
                FetchMainElements(true, true);
            }
            catch (Exception ex)
            {
                // On failure the document and both paths are cleared, so a later LoadData reads
                // the paths from the command line again, and version returns an empty string.
                xmlDoc = null;
                xsdFilePath = string.Empty;
                xmlFilePath = string.Empty;
                configRepositoryCache.CloseAll();

                HandleException(ex);
            }
        }


        private void LoadXsdSchema()
        {
            // A new generator is built on every call and the previous one is disposed first. The
            // root element, if configured, is given an empty namespace; otherwise null is passed.
            schemaSet = schemaSetSource.GetSchemaSet(xsdFilePath);

            if (xmlGen != null)
                xmlGen.Dispose();

            xmlGen = new XMLGenerator.XmlGenerator(schemaSet,
                !string.IsNullOrEmpty(xmlGenParams?.RootElement) ? new XmlQualifiedName (xmlGenParams.RootElement, "") : null, true);

            // The generator's lists are cleared and refilled from xmlGenParams, so settings from
            // an earlier schema do not carry over.
            xmlGen.DoNotGenerateValueElements.Clear();
            foreach (var item in xmlGenParams.DoNotGenerateValueElements)
                xmlGen.DoNotGenerateValueElements.Add(item);

            xmlGen.GenerateAllChoicesForElements.Clear();
            foreach (var item in xmlGenParams.GenerateAllChoicesForElements)
                xmlGen.GenerateAllChoicesForElements.Add(item);

            // Suggested choices and thresholds come from the document context's creation
            // parameters; when those are null, both collections stay empty.
            var pars = documentContext.CreationParameters;
            xmlGen.SuggestedChoices.Clear();
            xmlGen.ElementThresholds.Clear();
            xmlGen.SetDoNotProcessChildrenElements(xmlGenParams.DoNotProcessChildrenElements);

            if (pars != null)
            {
                // Choice patterns are grouped by schema parent. For example, choices (A,"x"),
                // (A,"y") and (B,"z") give A → [Regex x, Regex y] and B → [Regex z]. Entries with
                // an empty Choice are left out of the arrays but still create a key for their
                // parent.
                var differntParents = pars.Choices.Select(e => e.SchemaParent).Distinct();
                foreach (var DifferentParent in differntParents)
                {
                    xmlGen.SuggestedChoices.Add(
                        DifferentParent,
                        pars.Choices
                        .Where(c => c != null && !string.IsNullOrEmpty(c.Choice) && string.Equals(c.SchemaParent, DifferentParent))
                        .Select(c => new Regex(c.Choice))
                        .ToArray());
                }

                // Each threshold becomes a (element name, count) tuple; FetchMainElements later
                // reads it to limit how many instances of an element are listed.
                xmlGen.ElementThresholds
                    .AddRange(pars.ElementsThresholds.Select(et => new Tuple<string, int>(et.ElementName, et.Threshold)).ToArray());
            }

            // All generator options above are set before the schema set is processed.
            xmlGen.ProcessSchemaSet();

            // A fresh namespace manager is used, so prefixes from an earlier schema are not
            // reused.
            nsmgr = new XmlNamespaceManager(new NameTable());
            foreach (var qname in xmlGen.Namespaces)
            {
                nsmgr.AddNamespace(qname.Name, qname.Namespace);
            }
        }

        private void PrepeareXMLConfigsRepositories()
        {
            // Both repositories are reset first, so a failure partway through does not leave a mix
            // of old and new configs.
            xmlConfigRepository = null;
            xsdConfigRepository = null;

            //Przeładuj zawsze dane z pliku xmlconfig
            configRepositoryCache.Close(JPK_SF_FileNameService.GetReportConfigName(xmlFilePath));

            // The report config was closed just above, so this Get reads the file from disk
            // instead of returning a cached copy.
            if (hasXmlConfig)
                xmlConfigRepository =
                    configRepositoryCache.Get(JPK_SF_FileNameService.GetReportConfigName(xmlFilePath), null);

            xsdConfigRepository =
                configRepositoryCache.Get(JPK_SF_FileNameService.GetSchemaConfigName(xsdFilePath), null);

            // The handler receives null when there is no report config repository.
            if (SetPrintOptions != null)
                SetPrintOptions(xmlConfigRepository?.GetObject<JPK_SF_PrintCustomOptions>("/PrintOptions"));

            string elementConfigXPathRedirected = string.Empty;
            // An empty path asks for a repository-level redirection, which may replace
            // xsdConfigRepository with another repository before the sections below are read.
            xmlConfigRedirectionService.GetRedirection(string.Empty, ref xsdConfigRepository, ref elementConfigXPathRedirected);

            // The "/XmlGeneratorParams" section is needed because LoadXsdSchema reads its lists
            // directly, while "/AdditionalConfigurationComponents" is optional and gives null when
            // missing.
            var xel = xsdConfigRepository.GetElement("/XmlGeneratorParams");
            xmlGenParams = xel.FromXElement<XmlGeneratorParams>();

            xel = xsdConfigRepository.GetElement("/AdditionalConfigurationComponents");
            additionalConfigurationComponents = xel != null ? xel.FromXElement<AdditionalConfigurationComponents>() : null;
        }

        /// <summary>
        ///  Pozyskaj główne kategrie elementów
        /// </summary>
        private void FetchMainElements(bool loadXsdSchema, bool removeOptional)
        {
            // Only the first load rebuilds the schema and generator; a reload keeps the existing
            // ones.
            if (loadXsdSchema)
                LoadXsdSchema();

            mainElements.Clear();

            // The search starts at the generator's instance root with depth 0.
            InstanceGroup instanceRoot = FindMainDataRootElement(xmlGen.InstanceRoot, 0); // znajdź główny wrapper elementów danych
            if (instanceRoot == null)
                throw new InvalidDataException("Nie znaleziono głównego elementu danych sprawozdania.");

            // The collection is filled first, and then rows are added to each element in order.
            FetchMainElements(instanceRoot);
            AddRowsToMainElements();

            if (removeOptional)
            {
                // The elements removed are written to the file by Save, and the pairs returned by
                // the removal are then handed to the restore step, so the file on disk is saved
                // between removal and restoration.
                if (documentContext.CreationParameters?.OptionalKwotaB1Remove ?? false)
                {
                    var removeElementsParentChildPairs = RemoveOptionalKwotaB1Elements();
                    xmlDoc.Save(xmlFilePath);
                    RestoreOptionalKwotaB1Elements(removeElementsParentChildPairs);
                }
            }

        }

        protected virtual void AddRowsToMainElements()
        {
            WaitIndicatorText = "Wczytywanie danych";
            foreach (var me in mainElements)
            {
                // Each main element starts from the schema config repository; the redirection for
                // its ConfigXPath may replace the repository and give a redirected name.
                IXMLConfigRepository configRepository = xsdConfigRepository;
                var redirectedElementQName = string.Empty;
                me.XRows.Clear();

                // Other methods called during row loading can read currMainElement to know which
                // main element the rows belong to.
                currMainElement = me;
                xmlConfigRedirectionService.GetRedirection(me.ConfigXPath, ref configRepository, ref redirectedElementQName);
                LoadConfigsForMainElement(currMainElement, configRepository, redirectedElementQName);
                // Rows are added from the element's instance node at level 0; the index is passed
                // one-based, so Index 0 becomes 1.
                AddRowForElement(null, me.InstElem, 0, xmlConfigRepository, configRepository, redirectedElementQName, me.Index + 1, 0, false);
                currMainElement = null;
            }
        }

        /// <summary>
        /// Wyszukaj główną grupę elementów danych sprawozdania
        /// </summary>
	    private InstanceGroup FindMainDataRootElement(InstanceGroup instanceGroup, int level)
        {
                // A group is returned as soon as one of its direct children is a schema element
                // named "Naglowek", so the first match in depth-first order wins.
                for (int i = 0; i < instanceGroup.NoOfChildren; i++)
                {
                    InstanceGroup igt = instanceGroup.GetChild(i);
                    var isNagl = (igt as InstanceElement)?.SchemaElement?.Name?.Equals("Naglowek");
                    if (isNagl ?? false)
                        return instanceGroup;

                    // Recursion is limited: groups at depth 0 through 6 are checked for a
                    // "Naglowek" child, and nothing deeper is searched.
                    if (level <= 5)
                    {
                        var rootGroup = FindMainDataRootElement(igt, level + 1);
                        if (rootGroup != null)
                            return rootGroup;
                    }
                }

                // Returns null when no such group is found within that depth; FetchMainElements
                // then throws InvalidDataException.
                return null;
        }

        /// <summary>
        /// Wyszukaj główne elementu danych sprawozdania
        /// </summary>
	    private void FetchMainElements(InstanceGroup instanceGroup)
        {
                // Walks the children of the data root; each instance element becomes a main
                // element unless its config marks it as PassThrough, in which case its own
                // children are searched instead.
                for (int i = 0; i < instanceGroup.NoOfChildren; i++)
                {
                    InstanceGroup igt = instanceGroup.GetChild(i);
                    InstanceElement ie = igt as InstanceElement;
                    bool isPassTrough = false;
                    if (ie != null)
                    {
                        // The config is looked up by the last step of the element's XPath, for
                        // example "/Naglowek".
                        var xel = LoadConfigForElement("/" + ie.XPath.GetLastElementFromXPath());
                        isPassTrough = xel?.Element("PassThrough") != null;
                    }

                    if (ie != null && !isPassTrough)
                    {
                        // element główny
                        XElement[] xElements = xmlDoc.XPathSelectElements(ie.XPath, nsmgr).ToArray();
                        var index = 0;
                        // Threshold defaults to 1. For example, with threshold 3 and five matching
                        // XML elements, indexes 0, 1 and 2 are added with the multi-instance flag
                        // true. With threshold 1 only one entry is added and the flag is false.
                        // With no matching elements nothing is added.
                        int threshold = xmlGen.ElementThresholds?.FirstOrDefault(et => et.Item1 == ie.QualifiedName.Name)?.Item2 ?? 1;
                        foreach (var xElem in xElements)
                        {
                            mainElements.Add(new MainElementData(ie, index, threshold > 1, this.AmountType));
                            if (++index >= threshold) break;
                        }
                    }
                    else
                    {
                        // Non-element groups, such as sequences or choices, and PassThrough
                        // elements are searched recursively with no depth limit.
                        FetchMainElements(igt);
                    }
                }
        }

        /// <summary>
        /// Funkcja pomocnicza, załadowanie xelementu konfiguracyjnego przekierowanego do sekcji View, jeżeli istnieje
        /// </summary>
	    private XElement LoadConfigForElement(string elementConfigXPath)
        {

            // The element path is first redirected: if the redirection gives a name, the path
            // becomes "/" + that name, and the repository may change too.
            IXMLConfigRepository configRepository = xsdConfigRepository;
            var redirectedElementQName = (string)null;
            var elementConfigXPathNew = elementConfigXPath;

            if (xmlConfigRedirectionService.GetRedirection(elementConfigXPath, ref configRepository, ref redirectedElementQName))
            {
                if (!string.IsNullOrEmpty(redirectedElementQName))
                    elementConfigXPathNew = "/" + redirectedElementQName;
            }

            IXMLConfigRepository redirectedConfigRepository;
            string elementConfigXPathRedirected;
            // The out values from the overload are not needed here; only the config element is
            // returned.
            return LoadConfigForElement(elementConfigXPathNew, configRepository, ref redirectedElementQName, out redirectedConfigRepository, out elementConfigXPathRedirected);
        }

        private XElement LoadConfigForElement(string elementConfigXPath, IXMLConfigRepository configRepository, ref string redirectedElementQName, out IXMLConfigRepository redirectedConfigRepository, out string elementConfigXPathRedirected)
        {

            // The out values start as the given repository and null, so every path through the
            // method assigns both.
            redirectedConfigRepository = configRepository;
            elementConfigXPathRedirected = null;
            // Only the path's "/View" child is checked for redirection. A redirected View with a
            // name gives the redirected repository and "/" + name; in every other case the
            // redirected repository is set to null.
            if (xmlConfigRedirectionService.GetRedirection(elementConfigXPath + "/View", ref redirectedConfigRepository, ref redirectedElementQName))
            {
                if (!string.IsNullOrEmpty(redirectedElementQName))
                    elementConfigXPathRedirected = "/" + redirectedElementQName;
                else
                    redirectedConfigRepository = null;
            }
            else
                redirectedConfigRepository = null;

            // For example, if "/X/View" redirects to name "Y" in another repository, the result is
            // that repository's "/Y" element; if not, it is "/X" from the given repository.
            return redirectedConfigRepository != null ?
                redirectedConfigRepository.GetElement(elementConfigXPathRedirected)
                : configRepository.GetElement(elementConfigXPath);
        }

        protected void LoadConfigsForMainElement(MainElementData mainElement, IXMLConfigRepository configRepository, string redirectedElementQName)
        {
            var elementConfigXPath = mainElement.ConfigXPath;
            // A name from the earlier redirection replaces the element's own config path.
            if (!string.IsNullOrEmpty(redirectedElementQName))
                elementConfigXPath = "/" + redirectedElementQName;

            IXMLConfigRepository redirectCfgRepository;
            string redirElementQname;

            var xel = LoadConfigForElement(elementConfigXPath, configRepository, ref redirectedElementQName, out redirectCfgRepository, out redirElementQname);
            // ConfigElement is set only when a config element exists, so an element with no config
            // keeps whatever value it already had.
            if (xel != null)
            {
                mainElement.ConfigElement = xel;
            }

            // All three parameter sets get both repositories and both paths; the redirected
            // repository and path are null when no View redirection exists.
            mainElement.CreateViewPresentationParameters(configRepository, redirectCfgRepository, elementConfigXPath, redirElementQname);
            mainElement.CreateViewGenerationParameters(configRepository, redirectCfgRepository, elementConfigXPath, redirElementQname, JpkSFTypesConvention);
            mainElement.CreateComparisonParameters(configRepository, redirectCfgRepository, elementConfigXPath, redirElementQname);
        }

        #endregion

    }
}
