/*
 * Drives a form that collects the parameters of a financial report: the company kind, the amount
 * unit (zloty or thousands), the accounting period and date range, optional balance-sheet and
 * profit-and-loss schemas, and the schema UI choices. Load() prepares a new report from the
 * highest available schemas, while Load(cp) rebuilds the form from stored creation parameters and
 * keeps most of it read-only. Selecting a company kind runs PrepareAmountInTysOrZl,
 * ReloadSchemaUIElements, ReloadAccountingPeriods and ReloadAccountingSystems in turn, and
 * selecting a period resets the date bounds and reloads the schemas. SaveCommand either builds a
 * new JPK_SF_CreationResult from the current selections or writes the edits back into the stored
 * parameters. The existingJPK_SFParameters field decides which of these two modes most getters and
 * setters work in.
 */
using DevExpress.Mvvm;
using PrilaDex.JPK_SF.Interfaces;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
	/// <summary>
	/// Implements IDataErrorInfo so the bound date fields show validation messages; HasErrors
	/// repeats the date checks for the save command.
	/// </summary>
	public class JPK_SFDocParamsViewModel : ViewModelBase, IDataErrorInfo
	{
		#region JPK_SFDocParamsViewModel (Constructors)
		/// <summary>
		/// Services are stored first because UseCompanyDataEnabled reads workContext. With no
		/// parameters loaded yet, UseCompanyData becomes true only when the work context allows
		/// fetching data. Setting AmountZL to true changes nothing here, because _AmountZL already
		/// starts true, so no company kind reload runs. The names map is read now because
		/// LoadCompanyKinds uses it later.
		/// </summary>
		public JPK_SFDocParamsViewModel(IJPK_SFFilesRepository filesRepository, 
			IJPK_SFVersionedSchemaRepository schemaRepository, 
			IJPK_SFSchemaUseService schemaUseService,
			IJPK_SFEditorWorkContext workContext,
			IJPK_SFAccountingService accountingService,
			IXMLConfigRepository configRepository,
			ISchemaSetSource schemaSetSource,
			IJPK_SFSchemaNamesMapRepository schemaNamesMapRepository,
			IDeclarationParametersRepository declarationParameters
			)
		{
			this.filesRepository = filesRepository;
			this.schemaRepository = schemaRepository;
			this.schemaUseService = schemaUseService;
			this.workContext = workContext;
			this.accountingService = accountingService;
			this.configRepository = configRepository;
			this.schemaSetSource = schemaSetSource;
			this.schemaNamesMapRepository = schemaNamesMapRepository;
			this.declarationParameters = declarationParameters;
			UseCompanyData = UseCompanyDataEnabled;
			AmountZL = true;
			// CanExecuteSaveCommand is queried again whenever a schema selection changes, through
			// RaiseCanExecuteChanged in those setters.
			this.SaveCommand = new DelegateCommand(SaveCommandExecuted, CanExecuteSaveCommand);

            _PrepareCommonUINamesMap();
		}

		#endregion

		#region JPK_SFDocParamsViewModel (Fields)

		private IJPK_SFFilesRepository filesRepository;

		private IJPK_SFVersionedSchemaRepository schemaRepository;

		private IJPK_SFEditorWorkContext workContext;

		private IJPK_SFSchemaUseService schemaUseService;

		private IJPK_SFAccountingService accountingService;

		private IXMLConfigRepository configRepository;

		private ISchemaSetSource schemaSetSource;

		private IJPK_SFSchemaNamesMapRepository schemaNamesMapRepository;

		private IDeclarationParametersRepository declarationParameters;

		/// <summary>
		/// Null while a new report is being prepared. Load(cp) sets it to the parameters of an
		/// existing report, and from then on the SelectedPeriod and SelectedCompanyKind getters
		/// take their values from it.
		/// </summary>
		private JPK_SF_CreationParameters existingJPK_SFParameters;

        /// <summary>
        /// Used by LoadCompanyKinds to replace display names and set the Default flag on company
        /// kinds.
        /// </summary>
        private JPK_SFUINamesMap uiCommonNamesMap;

		private Dictionary<string, IEnumerable<string>> choices = new Dictionary<string, IEnumerable<string>>();

		/// <summary>
		/// Holds whether both unit variants exist for the selected kind; the AmountEnabled getter
		/// also requires a new report.
		/// </summary>
		private bool _AmountEnabled = true;

        #endregion

        #region IDataErrorInfo Members

		/// <summary>
		/// Returns the validation message for a bound property name, or an empty string when it is
		/// valid. The bounds are compared on the Date part only. Example: if MinDate is the first
		/// day of the period and StartDate is one day earlier, "StartDate" returns the
		/// below-minimum message, with the period name added when a period is selected.
		/// </summary>
		public string this[string columnName] {
			get {
				if (columnName == "StartDate") {
					if (StartDate.Date < MinDate.Date) {
						if (SelectedPeriod != null) {
							return String.Format("Data \'od\' w roku obrachunkowym {0}", SelectedPeriod.Name) + Environment.NewLine + String.Format("powinna być nie mniejsza niż {0}", MinDate.ToShortDateString());
						} else {
							return String.Format("Data \'od\' powinna być nie mniejsza niż {0}", MinDate.ToShortDateString());
						}
					} else if (StartDate > EndDate) {
						return "Data \'od\' powinna być nie większa od daty \'do\'";
					}
				}
				if (columnName == "EndDate") {
					if (EndDate.Date > MaxDate.Date) {
						if (SelectedPeriod != null) {
							return String.Format("Data \'do\' w roku obrachunkowym {0}", SelectedPeriod.Name) + Environment.NewLine + String.Format("powinna być nie większa niż {0}", MaxDate.ToShortDateString());
						} else {
							return String.Format("Data \'do\' powinna być nie większa niż {0}", MaxDate.ToShortDateString());
						}
					} else if (StartDate > EndDate) {
						return "Data \'do\' powinna być nie mniejsza od daty \'od\'";
					}
				}

				if (columnName == "UnboundedOccurence")
				{
					return "Liczba wystąpień powinna być nie mniejsza niż 1";
				}
				
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the first non-empty message, checking StartDate before EndDate; no other
		/// property names are consulted.
		/// </summary>
		public string Error {
			get {
				string errorMessage = this["StartDate"];
				if (!string.IsNullOrEmpty(errorMessage)) {
					return errorMessage;
				}
				errorMessage = this["EndDate"];
				if (!string.IsNullOrEmpty(errorMessage)) {
					return errorMessage;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Applies the same date rules as the indexer but compares whole days only, so two values
		/// on the same day never fail the order check here.
		/// </summary>
		private bool HasErrors {
			get {
				if (StartDate.Date < MinDate.Date) {
					return true;
				}
				if (StartDate.Date > EndDate.Date) {
					return true;
				}
				if (EndDate.Date > MaxDate.Date) {
					return true;
				}
				return false;
			}
		}
		#endregion
		#region JPK_SFDocParamsViewModel (Members)

		void _PrepareCommonUINamesMap()
		{
			uiCommonNamesMap = schemaNamesMapRepository.GetCommonUINamesMap();
		}

        /// <summary>
        /// Holds one company kind list per amount unit. LoadCompanyKinds fills it.
        /// </summary>
        private readonly Dictionary<AmountPresentationStatus, IList<CompanyUIItem>> _companyKindsByAmountStatus = new Dictionary<AmountPresentationStatus, IList<CompanyUIItem>>();
		/// <summary>
		/// Returns the list for the current AmountStatus, so switching between zloty and thousands
		/// changes what this property returns. An empty array comes back before LoadCompanyKinds
		/// has filled the list for that unit. The setter writes only into the slot for the current
		/// unit.
		/// </summary>
		public IList<CompanyUIItem> CompanyKinds {
			get {
                if (!_companyKindsByAmountStatus.ContainsKey(AmountStatus))
				{
					return new CompanyUIItem[]{};
				}
				return _companyKindsByAmountStatus[AmountStatus];
			}
			set {
                _companyKindsByAmountStatus[AmountStatus] = value;
				RaisePropertyChanged("CompanyKinds");
			}
		}

		/// <summary>
		/// CompanyKindChanging is raised before the selection cascade runs and CompanyKindChanged
		/// after it.
		/// </summary>
		public event EventHandler CompanyKindChanging;

		public event EventHandler CompanyKindChanged;

		private CompanyUIItem _SelectedCompanyKind;

		/// <summary>
		/// When existing parameters are loaded, the getter ignores the backing field and looks up
		/// the stored kind by name in the current list.
		/// </summary>
		public CompanyUIItem SelectedCompanyKind {
			get {
				if (existingJPK_SFParameters != null) {
					return CompanyKinds.FirstOrDefault(c => c.Name == existingJPK_SFParameters.CompanyKind);
				}
				return _SelectedCompanyKind;
			}
			set {
				// For a loaded report, only null or the same kind name is accepted; a null still
				// gets through and clears the backing field.
				if (existingJPK_SFParameters != null && value != null && existingJPK_SFParameters.CompanyKind != value.Name) {
					throw new Exception("Zmiana statusu firmy dla instniejącego e-sprawozdania jest niedozwolona.");
				}
				_SelectedCompanyKind = value;
				RaisePropertyChanged("SelectedCompanyKind");
				// The try/finally makes sure CompanyKindChanged is raised even when
				// OnSelectedCompanyKindChanged throws, for example from PrepareAmountInTysOrZl.
				// The exception still reaches the caller.
				try
				{
					if (CompanyKindChanging != null)
					{
						CompanyKindChanging(this, new EventArgs());
					}
					// The cascade is skipped for null because PrepareAmountInTysOrZl reads
					// _SelectedCompanyKind.Name.
					if (_SelectedCompanyKind != null)
					{
						OnSelectedCompanyKindChanged();
					}
				}
				finally
				{
					if (CompanyKindChanged != null)
					{
						CompanyKindChanged(this, new EventArgs());    
					}
				}
			}
		}

		private IEnumerable<AccountingPeriod> _AccountingPeriods;

		public IEnumerable<AccountingPeriod> AccountingPeriods {
			get {
				return _AccountingPeriods;
			}
			set {
				_AccountingPeriods = value;
				RaisePropertyChanged("AccountingPeriods");
			}
		}

		private AccountingPeriod _SelectedPeriod;

		/// <summary>
		/// For a loaded report, the getter returns the stored period. The setter updates the
		/// backing field only when no report is loaded or when the value equals the stored period,
		/// but it always raises the notification and runs OnSelectedPeriodChanged.
		/// </summary>
		public AccountingPeriod SelectedPeriod {
			get {
				if (existingJPK_SFParameters != null) {
					return existingJPK_SFParameters.AccountingPeriod;
				}
				return _SelectedPeriod;
			}
			set {
				if (existingJPK_SFParameters == null || existingJPK_SFParameters.AccountingPeriod == value) { 
					_SelectedPeriod = value;
				}
				RaisePropertyChanged("SelectedPeriod");
				OnSelectedPeriodChanged();
			}
		}

        /// <summary>
        /// Filters schemas by Unit for two company kinds: "JednostkaInna" keeps Unit 0 only,
        /// "JednostkaMala" keeps Units 0 and 1, and any other kind keeps everything. Example: for
        /// schemas with Units 0, 1 and 2, the three cases return one, two and three entries.
        /// </summary>
        private IEnumerable<RZiSSchema> GetFilteredRZiSSchemas(IEnumerable<RZiSSchema> wholeSchema, string kind)
        {
            const string departmentKind1 = "JednostkaInna";
            const string departmentKind2 = "JednostkaMala";
            if (kind == departmentKind1)
            {
                return wholeSchema.Where(s => s.Unit == 0).ToArray();
            }
            if (kind == departmentKind2)
            {
                return wholeSchema.Where(s => s.Unit == 1 || s.Unit == 0).ToArray();
            }
            return wholeSchema.ToArray();
        }

        /// <summary>
        /// Uses the same Unit filter as the RZiS version; for any other kind, the input sequence is
        /// returned as it is rather than copied into an array.
        /// </summary>
        private IEnumerable<BilansSchema> GetFilteredBilansSchemas(IEnumerable<BilansSchema> wholeSchema, string kind)
        {
            const string departmentKind1 = "JednostkaInna";
            const string departmentKind2 = "JednostkaMala";
            if (kind == departmentKind1)
            {
                return wholeSchema.Where(s => s.Unit == 0).ToArray();
            }
            if (kind == departmentKind2)
            {
                return wholeSchema.Where(s => s.Unit == 1 || s.Unit == 0).ToArray();
            }
            return wholeSchema;
        }

		/// <summary>
		/// Reloads both schema lists for the financial year of the selected period, filtered by the
		/// selected kind's name; with no period or no kind, both lists become empty. Each
		/// assignment also clears the matching selection through the property setters.
		/// </summary>
		private void ReloadAccountingSystems()
		{
			var selectedAccountingPeriod = SelectedPeriod;
			if (selectedAccountingPeriod != null && _SelectedCompanyKind != null)
			{
                RZiSSchemas = GetFilteredRZiSSchemas(accountingService.GetRZiSSchemas(selectedAccountingPeriod.FinancialYearId), _SelectedCompanyKind.Name);
				BilansSchemas = GetFilteredBilansSchemas(accountingService.GetBilansSchemas(selectedAccountingPeriod.FinancialYearId), _SelectedCompanyKind.Name);
            }                
			else
			{
			    RZiSSchemas = new RZiSSchema[]{};
				BilansSchemas = new BilansSchema[]{};
			}

            // Applies the default profit-and-loss variant to SchemaUIElements once GetDefaultRZiS
            // has stored a non-empty value.
            if (!String.IsNullOrEmpty(DefaultRZiS))
                SetDefaultRZiS();

        }

        /// <summary>
        /// The null test reads the backing field _SelectedPeriod, while the else branch reads
        /// SelectedPeriod, which for a loaded report is the stored period.
        /// </summary>
        private void OnSelectedPeriodChanged()
		{
			if (_SelectedPeriod == null)
			{
				// With no period, the bounds are opened to the full DateTime range and both dates
				// are reset to now, so the bound checks cannot fail.
				MinDate = DateTime.MinValue;
				MaxDate = DateTime.MaxValue;
				StartDate = EndDate = DateTime.Now;
				BilansSchemas = new BilansSchema[]{};
				RZiSSchemas = new RZiSSchema[]{};
			}
			else
			{
				var period = SelectedPeriod;
				// The period's start and end become both the allowed bounds and the initial range,
				// so a new selection starts from the whole period.
				MinDate = StartDate = period.StartDate;
				MaxDate = EndDate = period.EndDate;

                // Schema UI elements are rebuilt before the accounting schemas so that
                // SetDefaultRZiS, called at the end of ReloadAccountingSystems, acts on the new
                // elements.
                ReloadSchemaUIElements();
                ReloadAccountingSystems();
			}
			// While the flag is on, AccountingSchemasEnabled comes down to available periods and a
			// new report, so the flag is switched off as soon as either of those no longer holds.
			if (UseCompanyStructures)
			{
				UseCompanyStructures = AccountingSchemasEnabled;
            }
            
			// The date properties are plain auto-properties, so their change notifications are
			// raised together here.
			RaisePropertyChanged("AccountingSchemasEnabled");
			RaisePropertyChanged("MinDate");
			RaisePropertyChanged("MaxDate");
			RaisePropertyChanged("StartDate");
			RaisePropertyChanged("EndDate");
		}

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public DateTime MinDate { get; set; }
		public DateTime MaxDate { get; set; }

		public bool UseCompanyData { get; set; }

		/// <summary>
		/// True only for a new report when the work context allows fetching data.
		/// </summary>
		public bool UseCompanyDataEnabled {
			get {
				return Preparing4New && workContext.FetchingFKDataAllowed;
			}
		}

		private bool _UseCompanyStructures;

		/// <summary>
		/// Turning the flag off clears both schema selections and WithBuffer, which only apply when
		/// company structures are used.
		/// </summary>
		public bool UseCompanyStructures {
			get {
				return _UseCompanyStructures;
			}
			set {
				_UseCompanyStructures = value;
				if (!value) {
					SelectedBilansSchema = null;
					SelectedRZiSSchema = null;
					WithBuffer = false;
				}
				RaisePropertyChanged("UseCompanyStructures");
				RaisePropertyChanged("AccountingSchemasEnabled");
				RaisePropertyChanged("WithBuffer");
			}
		}

		private IEnumerable<BilansSchema> _BilansSchemas;

		/// <summary>
		/// Replacing the list always clears the selection, so Load(cp) picks the saved schema only
		/// after the lists have been reloaded.
		/// </summary>
		public IEnumerable<BilansSchema> BilansSchemas
		{
			get
			{
				return _BilansSchemas;
			}
			set
			{
				_BilansSchemas = value;
				RaisePropertyChanged("BilansSchemas");
				SelectedBilansSchema = null;
			}
		}

		private BilansSchema _SelectedBilansSchema;

		/// <summary>
		/// Also raises HasChanges and refreshes SaveCommand, so the save button reacts to schema
		/// edits on a loaded report.
		/// </summary>
		public BilansSchema SelectedBilansSchema
		{
			get
			{
				return _SelectedBilansSchema;
			}
			set
			{
				_SelectedBilansSchema = value;
				RaisePropertyChanged("SelectedBilansSchema");
			    RaisePropertyChanged("HasChanges");
                SaveCommand.RaiseCanExecuteChanged();
             }
		}

		private IEnumerable<RZiSSchema> _RZiSSchemas;

		public IEnumerable<RZiSSchema> RZiSSchemas
		{
			get
			{
				return _RZiSSchemas;
			}
			set
			{
				_RZiSSchemas = value;
				RaisePropertyChanged("RZiSSchemas");
				SelectedRZiSSchema = null;
			}
		}

		private RZiSSchema _SelectedRZiSSchema;

		/// <summary>
		/// Raises the same notifications as SelectedBilansSchema.
		/// </summary>
		public RZiSSchema SelectedRZiSSchema
		{
			get
			{
				return _SelectedRZiSSchema;
			}
			set
			{
				_SelectedRZiSSchema = value;
				RaisePropertyChanged("SelectedRZiSSchema");
			    RaisePropertyChanged("HasChanges");
                SaveCommand.RaiseCanExecuteChanged();
            }
		}

		/// <summary>
		/// Plain auto-property; callers raise its notification themselves, as UseCompanyStructures
		/// and Load(cp) do.
		/// </summary>
		public bool WithBuffer { get; set; }

		private bool _AmountZL = true;

		/// <summary>
		/// AmountZL and AmountTYS are kept as opposites. Each setter writes both backing fields
		/// directly instead of calling the other setter, then reloads the company kinds once.
		/// Setting the current value does nothing.
		/// </summary>
		public bool AmountZL {
			get {
				return _AmountZL;
			}
			set {
				if (_AmountZL != value) {
					_AmountZL = value;
					_AmountTYS = !_AmountZL;
					_CompanyKindsReloaded();
				}
			}
		}

		private bool _AmountTYS;
		public bool AmountTYS {
			get {
				return _AmountTYS;
			}
			set {
				if (_AmountTYS != value) {
					_AmountTYS = value;
					_AmountZL = !_AmountTYS;
					_CompanyKindsReloaded();
				}
			}
		}

		public bool OptionalKwotaB1Remove { get; set; }

		/// <summary>
		/// Runs after a unit change, when CompanyKinds already returns the other unit's list. It
		/// keeps the selection by display name if the new list has an entry with the same NameUI;
		/// otherwise it picks the entry marked Default, then the first entry, or null when the list
		/// is empty.
		/// </summary>
		private void _CompanyKindsReloaded()
		{
            var selectedNameUI = SelectedCompanyKind == null ? String.Empty : SelectedCompanyKind.NameUI;
            RaisePropertyChanged("CompanyKinds");
            if (CompanyKinds.Any(c => c.NameUI == selectedNameUI))
				SelectedCompanyKind = CompanyKinds.First(c => c.NameUI == selectedNameUI);
			else
				SelectedCompanyKind = (CompanyKinds.Any(c => c.Default) ? (CompanyKinds.First(c => c.Default)) : CompanyKinds.FirstOrDefault());
		}

		/// <summary>
		/// Derived only from AmountZL; it decides which CompanyKinds list is visible.
		/// </summary>
		public AmountPresentationStatus AmountStatus {
			get {
				return AmountZL ? AmountPresentationStatus.Zloty : AmountPresentationStatus.ThousandPLN;
			}
		}

		/// <summary>
		/// Preparing4New means no report is loaded, PreparingNewParams is also true for a restored
		/// report, and Restoring means a loaded report that was restored. Together these flags
		/// choose the texts and the locking below.
		/// </summary>
		public bool Preparing4New {
			get {
				return existingJPK_SFParameters == null;
            }
        }

		public bool PreparingNewParams
		{
			get
			{
				return existingJPK_SFParameters == null || existingJPK_SFParameters.Restored;
			}
		}

		public bool Restoring
		{
			get
			{
				return existingJPK_SFParameters != null && existingJPK_SFParameters.Restored;
			}
		}

		/// <summary>
		/// Chooses one of three headings: a loaded report that was not restored, a new report, or a
		/// restored one.
		/// </summary>
		public string MainInformation {
			get {
				if (!PreparingNewParams) {
					return "Właściwości sprawozdania finansowego";
				}
				if (!Restoring) {
					return "Na podstawie poniższych parametrów program utworzy strukturę sprawozdania finansowego";
                }
                return "Uzupełnienie parametrów istniejącego sprawozdania";
            }
		}

		public string RefreshButtonText {
			get {
				return "Odśwież" + Environment.NewLine + "dane";
			}
		}

		/// <summary>
		/// A new or restored report always counts as changed, so saving depends only on valid
		/// dates. For a loaded report, the editable values are compared with the stored ones, and a
		/// missing schema selection matches a stored null or empty name. Example: with an empty
		/// stored BilansSchema, no selection means no change, while selecting any schema counts as
		/// a change.
		/// </summary>
		public bool HasChanges {
			get {
				if(PreparingNewParams)
					return true;
				if (existingJPK_SFParameters != null) {
					if (SelectedBilansSchema == null && !string.IsNullOrEmpty(existingJPK_SFParameters.BilansSchema) || 
						SelectedBilansSchema != null && !string.Equals(SelectedBilansSchema.Name, existingJPK_SFParameters.BilansSchema)) {
						return true;
					}
					if (SelectedRZiSSchema == null && !string.IsNullOrEmpty(existingJPK_SFParameters.RZiSSchema) ||
						SelectedRZiSSchema != null && !string.Equals(SelectedRZiSSchema.Name, existingJPK_SFParameters.RZiSSchema))
					{
						return true;
					}
					if (existingJPK_SFParameters.WithBuffer != WithBuffer) {
						return true;
					}
					if (existingJPK_SFParameters.OptionalKwotaB1Remove != OptionalKwotaB1Remove)
					{
						return true;
					}
					if (existingJPK_SFParameters.UseCompanyData != UseCompanyData) {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Covers the same three modes as MainInformation.
		/// </summary>
		public string SaveButtonText {
			get {
				if(!PreparingNewParams)
					return "Zapisz";
				if (!Restoring)
				{
					return "Utwórz sprawozdanie";
				}
				return "Zapisz parametry";
            }
		}

		public string CompanyDataInfo {
			get {
                return "Do sprawozdania \nfinansowego program \npobierze następujące dane: \nnazwa firmy, adres, NIP";
			}
		}

		public IEnumerable<SchemaUIElement> SchemaUIElements { get; set; }

		public DelegateCommand SaveCommand { get; private set; }

		private JPK_SF_CreationResult creationResult;

		public JPK_SF_CreationResult CreationResult
		{
            get
            {
                return this.creationResult;
            }
        }
        #region ProvidedProperties
        /// <summary>
        /// Taken from the selected kind; null when no kind is selected.
        /// </summary>
        private string SchemaFileName
        {
            get { return this.SelectedCompanyKind?.SchemaFileName; }
        }
        /// <summary>
        /// Uses the directory of the stored XSD path when a report is loaded, otherwise the
        /// directory of the selected kind's schema file, and null if neither is available.
        /// </summary>
        private string SchemaDirectoryPath 
        { 
            get {
                if (this.existingJPK_SFParameters?.XSDFilePath != null)
                    return Path.GetDirectoryName(this.existingJPK_SFParameters.XSDFilePath);
                return this.SelectedCompanyKind?.SchemaFilePath == null ? null : Path.GetDirectoryName(this.SelectedCompanyKind?.SchemaFilePath); 
            } 
        }
        /// <summary>
        /// Joins the two parts, so for a loaded report the kind's file name is looked up inside the
        /// stored directory. Returns null if either part is null or empty.
        /// </summary>
        private string SchemaFilePath
        {
            get
            {
                if (String.IsNullOrEmpty(this.SchemaDirectoryPath) || String.IsNullOrEmpty(this.SchemaFileName))
                    return null;
                return Path.Combine(this.SchemaDirectoryPath, this.SchemaFileName);
            }
        }
        #endregion
        #region ProvidedDelegates
        /// <summary>
        /// Set by the view. It receives the message of any exception caught in SaveCommandExecuted;
        /// if it is not set, the message is dropped.
        /// </summary>
        public Action<String> ErrorOccured { get; set; }
        /// <summary>
        /// Called by GetXSDFilePathForSelectedCompanyKind with a yes/no question. It must be set
        /// before saving a new report whose kind and start date trigger that question.
        /// </summary>
        public Func<String, bool> UserChoiceNeeded { get; set; }
        #endregion
        /// <summary>
        /// For a new report, builds creationResult from the current selections. For a loaded
        /// report, writes the editable values back into the stored parameters and wraps them in a
        /// new result, but only when HasChanges is true; otherwise creationResult keeps its
        /// previous value.
        /// </summary>
        private void SaveCommandExecuted()
		{
			try {
				if (existingJPK_SFParameters == null) {
                    this.creationResult = new JPK_SF_CreationResult();
					// A new period object is created so that the user's StartDate and EndDate,
					// which may be narrower than the financial year, do not change the listed
					// period.
					this.creationResult.AccountingPeriod = (SelectedPeriod == null) ? new AccountingPeriod() : new AccountingPeriod { FinancialYearId = SelectedPeriod.FinancialYearId, Name = SelectedPeriod.Name };
					this.creationResult.AccountingPeriod.StartDate = StartDate;
					this.creationResult.AccountingPeriod.EndDate = EndDate;
					this.creationResult.AmountStatus = AmountZL ? AmountPresentationStatus.Zloty : AmountPresentationStatus.ThousandPLN;
					this.creationResult.BilansSchema = (this.SelectedBilansSchema != null) ? this.SelectedBilansSchema.Name : string.Empty;
					// SelectedCompanyKind must not be null here; if it is, the exception is caught
					// and reported through ErrorOccured.
					this.creationResult.CompanyKind = SelectedCompanyKind.Name;
					this.creationResult.RZiSSchema = (this.SelectedRZiSSchema != null) ? this.SelectedRZiSSchema.Name : string.Empty;
					this.creationResult.WithBuffer = WithBuffer;
					this.creationResult.UseCompanyData = UseCompanyData;
					this.creationResult.OptionalKwotaB1Remove = OptionalKwotaB1Remove;

                    // Choices are cleared and rebuilt from the UI elements. Then elements of type
                    // TIdentyfikatorPodmiotu found in the schema file are added, using the choices
                    // gathered so far. Thresholds come from the same UI elements.
                    this.creationResult.ClearChoices();
                    this.creationResult.InjectChoices(this.SchemaUIElements);
                    this.creationResult.InjectChoiceByType(this.schemaUseService.FindElementsByTypeName(this.SchemaFilePath, "TIdentyfikatorPodmiotu", this.creationResult.Choices));

                    this.creationResult.InjectElementThresholds(this.SchemaUIElements);

                    // Resolved last because it may ask the user, and the answer affects only the
                    // XSD path.
                    this.creationResult.XSDFilePath = GetXSDFilePathForSelectedCompanyKind();
				}
                else
                {
                    if (HasChanges)
                    {
                        existingJPK_SFParameters.BilansSchema = (this.SelectedBilansSchema != null ? this.SelectedBilansSchema.Name : string.Empty);
                        existingJPK_SFParameters.RZiSSchema = (this.SelectedRZiSSchema != null ? this.SelectedRZiSSchema.Name : string.Empty);
                        existingJPK_SFParameters.WithBuffer = this.WithBuffer;
                        existingJPK_SFParameters.OptionalKwotaB1Remove = this.OptionalKwotaB1Remove;
                        existingJPK_SFParameters.UseCompanyData = this.UseCompanyData;
                        this.creationResult = new JPK_SF_CreationResult(existingJPK_SFParameters);
					}
				}
			} catch (Exception ex) {
                this.ErrorOccured?.Invoke(ex.Message);
			}
		}

        private const string _schemaVersion12ChoiceMessage = "Data początkowa roku obrachunkowego jest wcześniejsza niż 01.01.2024.\r\nE-Sprawozdanie za taki okres powinno być utworzone na podstawie schemy w wersji 1-2.\r\n\r\nCzy chcesz utworzyć e-Sprawozdanie na podstawie schemy w wersji 1-2?\r\nJeśli zostanie wybrane TAK, e-Sprawozdanie będzie przygotowane zgodnie ze schemą w wersji 1-2.\r\nWybranie NIE spowoduje przygotowanie e-Sprawozdania zgodnie ze schemą w wersji 1-3.";
        /// <param name="letUserChoice">Zależy od DelegateProvider'a UserChoiceNeeded</param>
        private string GetXSDFilePathForSelectedCompanyKind(bool letUserChoice = true)
        {
            string xsdFilePath = this.SchemaFilePath;
            if (this.StartDate < new DateTime(2024, 1, 1) && this.SelectedCompanyKind.Version == "1-3")
            {
                if (!letUserChoice || this.UserChoiceNeeded(_schemaVersion12ChoiceMessage))
                {
                    var status = this.AmountZL ? AmountPresentationStatus.Zloty : AmountPresentationStatus.ThousandPLN;
                    var companyKind = new JPK_SFCompanyKind(this.SelectedCompanyKind.Name, this.SelectedCompanyKind.Name);
                    var schemaDirectoryPath = this.schemaRepository.GetSchemaDirectoryPathForVersion("1-2");
                    xsdFilePath = this.schemaUseService.GetSchemaFilePath(companyKind, status, schemaDirectoryPath);
                }
            }
            return xsdFilePath;
        }

        /// <summary>
        /// The order matters. The unit check runs first and may throw or force a single unit. Then
        /// the UI elements are rebuilt and the periodicity flag is read from the schema file. Only
        /// after that are the periods and schemas reloaded, because AccountingPeriodsAvailable
        /// depends on IsPeriodableCompany.
        /// </summary>
        private void OnSelectedCompanyKindChanged()
		{
			PrepareAmountInTysOrZl();
			ReloadSchemaUIElements();
            IsPeriodableCompany = this.schemaUseService.IsPeriodableCompany(this.SchemaFilePath);
            RaisePropertyChanged("AccountingPeriodsAvailable");
			RaisePropertyChanged("AccountingPeriodsEnabled");
			RaisePropertyChanged("UseCompanyStructuresEnabled");
			
			ReloadAccountingPeriods();
			ReloadAccountingSystems();
        }

		/// <summary>
		/// Builds the UI elements from the schema path resolved without asking the user. For a
		/// loaded report, the stored values are injected. The disabling condition is true exactly
		/// when existing parameters are loaded, so elements and their choices stay editable only
		/// for a new report.
		/// </summary>
		private void ReloadSchemaUIElements()
		{
			var elements = new List<SchemaUIElement>(this.schemaUseService.GetSchemaUIElements(GetXSDFilePathForSelectedCompanyKind(false)).ToArray());

			if (existingJPK_SFParameters != null)
			{
				this.schemaUseService.InjectExistingParameters2List(elements, existingJPK_SFParameters);
			}

			if(!PreparingNewParams || Restoring)
			{
				foreach (var element in elements) {
					element.Enabled = false;
					foreach (var schemaUIElementChoice in element.Choices) {
						schemaUIElementChoice.Enabled = false;
					}
				}
			}
			SchemaUIElements = elements;
			RaisePropertyChanged("SchemaUIElements");
		}

        /// <summary>
        /// Set from the schema file in OnSelectedCompanyKindChanged.
        /// </summary>
        private bool IsPeriodableCompany { get; set; }

		/// <summary>
		/// Requires data fetching to be allowed, a selected kind whose name does not contain
		/// "konsolidowa", and a schema marked as periodical.
		/// </summary>
		public bool AccountingPeriodsAvailable {
			get {
				return workContext.FetchingFKDataAllowed && SelectedCompanyKind != null && !SelectedCompanyKind.Name.Contains("konsolidowa") && IsPeriodableCompany;
			}
		}

        /// <summary>
        /// These enabled flags add Preparing4New on top of availability, so a loaded report shows
        /// its values read-only.
        /// </summary>
        public bool UseCompanyStructuresEnabled {
			get {
				return AccountingPeriodsEnabled && UseCompanyDataEnabled;
			}
		}

		public bool AccountingSchemasEnabled {
			get {
				return UseCompanyStructures && AccountingPeriodsAvailable && Preparing4New;
			}
		}

		public bool AccountingPeriodsEnabled {
			get {
				return AccountingPeriodsAvailable && Preparing4New;
			}
		}

		/// <summary>
		/// The setter stores whether both units exist; the getter also requires a new report.
		/// </summary>
		public bool AmountEnabled {
            get
            {
                return _AmountEnabled && Preparing4New;
            }
			set
			{
                _AmountEnabled = value;
			}
		}

		/// <summary>
		/// Lists the financial years sorted by start date for a new report when periods are
		/// available, or only the stored period for a loaded report. The list and the selection are
		/// replaced only when the count changes, so reselecting a kind with the same number of
		/// years keeps the chosen period. When they are replaced, the period with the latest start
		/// is selected, or null if the list is empty.
		/// </summary>
		private void ReloadAccountingPeriods()
		{
			var accountingPeriods = new AccountingPeriod[]{};
			if (existingJPK_SFParameters == null) {
				if (AccountingPeriodsAvailable) {
					accountingPeriods = accountingService.GetFinancialYears().Select( y => new AccountingPeriod(y)).OrderBy( ap => ap.StartDate).ToArray();
				}
			} else {
				accountingPeriods = new AccountingPeriod[]{ existingJPK_SFParameters.AccountingPeriod };
			}
			if ((AccountingPeriods == null) || (accountingPeriods.Count() != AccountingPeriods.Count())) {
				AccountingPeriods = accountingPeriods;
				SelectedPeriod = (AccountingPeriods.Any() ? AccountingPeriods.OrderByDescending(ap => ap.StartDate).First() : null);
			}
		}

		/// <summary>
		/// Rebuilds both unit lists from the schema infos and drops any kind named "JPK", ignoring
		/// case. A null source leaves both lists absent, so CompanyKinds returns an empty array.
		/// </summary>
		private void LoadCompanyKinds(IList<JPK_SF_SchemaInfo> source)
		{
			_companyKindsByAmountStatus.Clear();
			if (source == null) {
				return;
			}
			_companyKindsByAmountStatus.Add(
			    AmountPresentationStatus.ThousandPLN,
			    source.Where(schemaInfo => schemaInfo.AmountPresentation == AmountPresentationStatus.ThousandPLN && !String.Equals(schemaInfo.Kind.Kind, "JPK", StringComparison.OrdinalIgnoreCase))
			          .Select(schemaInfo => new CompanyUIItem
			                                {
			                                    Name = schemaInfo.Kind.Kind,
			                                    NameUI = schemaInfo.Kind.Description,
			                                    Version = schemaInfo.Version,
			                                    SchemaFilePath = schemaInfo.FilePath
			                                })
			          .ToArray());
			_companyKindsByAmountStatus.Add(
			    AmountPresentationStatus.Zloty,
			    source.Where(schemaInfo => schemaInfo.AmountPresentation == AmountPresentationStatus.Zloty && !String.Equals(schemaInfo.Kind.Kind, "JPK", StringComparison.OrdinalIgnoreCase))
			          .Select(schemaInfo => new CompanyUIItem
			                                {
			                                    Name = schemaInfo.Kind.Kind,
			                                    NameUI = schemaInfo.Kind.Description,
			                                    Version = schemaInfo.Version,
			                                    SchemaFilePath = schemaInfo.FilePath
			                                })
			          .ToArray());

			// When the names map has an entry for a kind, a non-empty UI name replaces the
			// description and the Default flag is copied. SingleOrDefault throws if the map holds
			// two entries for the same name.
			if (uiCommonNamesMap != null)
			{
				foreach (var kind in _companyKindsByAmountStatus.Values)
				{
					
					foreach (var kindEl in kind)
					{
						var namesMapElement = uiCommonNamesMap.SingleElements.SingleOrDefault(s => s.SchemaElementName == kindEl.Name);
						if (namesMapElement != null)
						{
							if (!string.IsNullOrEmpty(namesMapElement.UIElementName))
							{
								kindEl.NameUI = namesMapElement.UIElementName;
							}
							kindEl.Default = namesMapElement.Default;
						}
					}
				}
			}
			// Sorting happens after renaming, so the order follows the names the user sees.
			_companyKindsByAmountStatus[AmountPresentationStatus.Zloty] = _companyKindsByAmountStatus[AmountPresentationStatus.Zloty].OrderBy( item => item.NameUI).ToList();
			_companyKindsByAmountStatus[AmountPresentationStatus.ThousandPLN] = _companyKindsByAmountStatus[AmountPresentationStatus.ThousandPLN].OrderBy( item => item.NameUI).ToList();
			RaisePropertyChanged("CompanyKinds");

		}

		/// <summary>
		/// Looks up the selected kind's name in both unit lists, counting only entries that have a
		/// schema file name. If neither list has it, the method throws. If both have it, the unit
		/// switch is enabled. If only one has it, the switch is disabled and that unit is forced by
		/// writing the backing fields directly, which skips the company kind reload. Example: a
		/// kind listed only under thousands sets _AmountZL to false and _AmountTYS to true.
		/// </summary>
		private void PrepareAmountInTysOrZl()
		{
			CompanyUIItem forTYS = null;
			CompanyUIItem forZL = null;
			if(_companyKindsByAmountStatus.ContainsKey(AmountPresentationStatus.ThousandPLN))
                forTYS = _companyKindsByAmountStatus[AmountPresentationStatus.ThousandPLN].FirstOrDefault(x => x.Name == _SelectedCompanyKind.Name && !string.IsNullOrEmpty(x.SchemaFileName));
			if (_companyKindsByAmountStatus.ContainsKey(AmountPresentationStatus.Zloty))
                forZL = _companyKindsByAmountStatus[AmountPresentationStatus.Zloty].FirstOrDefault(x => x.Name == _SelectedCompanyKind.Name && !string.IsNullOrEmpty(x.SchemaFileName));
            if (forTYS == null && forZL == null)
			{
				throw new ArgumentException("'" + _SelectedCompanyKind.NameUI + "' nie spełnia przyjętych założeń dotyczących jednostek.");
            }
            AmountEnabled = (forTYS != null) && (forZL != null);
                RaisePropertyChanged("AmountEnabled");

			if (forTYS == null || forZL == null)
			{
				_AmountZL = (forTYS == null);
				_AmountTYS = (forTYS != null);
				RaisePropertyChanged("AmountZL");
				RaisePropertyChanged("AmountTYS");
			}
		}


        /// <summary>
        /// Prepares a new report. It clears any loaded parameters, fills the kinds from the highest
        /// available schema versions, and selects the default or first kind in the current unit,
        /// which runs the whole cascade. Finally it reads and applies the default profit-and-loss
        /// variant.
        /// </summary>
        public void Load()
		{
			existingJPK_SFParameters = null;
			LoadCompanyKinds(schemaUseService.GetAllSchemasInHighestAvailableVersion());
			if (CompanyKinds.Any())
			{
				if (existingJPK_SFParameters == null)
				{
					SelectedCompanyKind = CompanyKinds.Any(c => c.Default) ? CompanyKinds.First(c => c.Default) : CompanyKinds.First();
				}
			}

            GetDefaultRZiS();
            SetDefaultRZiS();
        }
        
        /// <summary>
        /// Static, so a value read by one instance is shared by every instance of this view model.
        /// </summary>
        private static string DefaultRZiS = string.Empty;
        /// <summary>
        /// Runs only for a new report. When DefaultRZiS equals the string tested here, the
        /// "RZiSPor" item is selected, otherwise "RZiSKalk". The item is set in the first choice of
        /// a "RZiS" element or, if there is none, in the "RZiS" group choice of a "RZiSJednostka"
        /// element, where it is set only if the parents allow enabling and cleared otherwise. First
        /// throws if an expected item is missing.
        /// </summary>
        private void SetDefaultRZiS()
        {
            if (existingJPK_SFParameters != null || SchemaUIElements == null)
                return;

            if (DefaultRZiS.Equals("Porównawczy"))
            {
                if (SchemaUIElements.Any(s => s.Name.Equals("RZiS")))
                {
                    var drugaForma = SchemaUIElements.First(s => s.Name.Equals("RZiS")).Choices.First().Items.First(i => i.Name.Equals("RZiSPor"));
                    SchemaUIElements.First(s => s.Name.Equals("RZiS")).Choices.First().SelectedItem = drugaForma;
                }
                else if (SchemaUIElements.Any(s => s.Name.Equals("RZiSJednostka")))
                {
                    var drugaFormaJednostka = SchemaUIElements.First(s => s.Name.Equals("RZiSJednostka")).Choices.First(e => e.Group.Equals("RZiS"));
                    drugaFormaJednostka.SelectedItem = drugaFormaJednostka.ParentsAllowMeUIEnable ? drugaFormaJednostka.Items.First(i => i.Name.Equals("RZiSPor")) : null;
                }

            }
            else
            {
                if (SchemaUIElements.Any(s => s.Name.Equals("RZiS")))
                {
                    var pierwszaForma = SchemaUIElements.First(s => s.Name.Equals("RZiS")).Choices.First().Items.First(i => i.Name.Equals("RZiSKalk"));
                    SchemaUIElements.First(s => s.Name.Equals("RZiS")).Choices.First().SelectedItem = pierwszaForma;
                }
                else if (SchemaUIElements.Any(s => s.Name.Equals("RZiSJednostka")))
                {
                    var pierwszaFormaJednostka = SchemaUIElements.First(s => s.Name.Equals("RZiSJednostka")).Choices.First(e => e.Group.Equals("RZiS"));
                    pierwszaFormaJednostka.SelectedItem = pierwszaFormaJednostka.ParentsAllowMeUIEnable ? pierwszaFormaJednostka.Items.First(i => i.Name.Equals("RZiSKalk")) : null;
                }
            }
        }

        /// <summary>
        /// Reads the TypeOfVariantOfProfitAndLossAccount element under the root of the declaration
        /// parameters document; if that element is missing, reading Value throws.
        /// </summary>
        private void GetDefaultRZiS()
        {
            DefaultRZiS = declarationParameters.ReadDeclarationParameters().Root.Element(XName.Get("TypeOfVariantOfProfitAndLossAccount")).Value;
        }

        /// <summary>
        /// Rebuilds the form for an existing report. The parameters are stored before validation so
        /// that SchemaDirectoryPath resolves from cp.XSDFilePath. The schema file resolved for the
        /// stored kind and unit must have the same file name as the stored one, compared without
        /// regard to case, or loading fails.
        /// </summary>
        public void Load(JPK_SF_CreationParameters cp)
		{
			existingJPK_SFParameters = cp;
			if (cp == null) {
				throw new ArgumentException("Nie można zainicjować danych kontrolki wartością NULL.");
			}
			if (string.IsNullOrEmpty(cp.CompanyKind)) {
				throw new ArgumentException("Status firmy nie został określony w sprawozdaniu.");
			}

			var companyKind = new JPK_SFCompanyKind(cp.CompanyKind, cp.CompanyKind);
            var directoryPath = this.SchemaDirectoryPath;
			var xsdFilePath = schemaUseService.GetSchemaFilePath(companyKind, cp.AmountStatus, directoryPath);
			var fileName1 = Path.GetFileName(xsdFilePath);

			var version = schemaRepository.GetSchemaVersionFromDirectory(xsdFilePath);
			var fileName2 = Path.GetFileName(cp.XSDFilePath);
			if (String.Compare(fileName1, fileName2, true) != 0) {
				throw new ArgumentException("Nie można określić schematu sprawozdania zgodnego z zadanymi parametrami.");
			}

			// Only this one schema becomes the company kind list, so the selection cannot move to
			// another kind.
			LoadCompanyKinds(new[] {new JPK_SF_SchemaInfo(new JPK_SFCompanyKind(cp.CompanyKind, cp.CompanyKind), version, cp.AmountStatus, xsdFilePath)});

			// Setting the unit reloads the kinds if it changes; the notifications are raised
			// explicitly because an unchanged value raises nothing.
			AmountZL = cp.AmountStatus == AmountPresentationStatus.Zloty;
			RaisePropertyChanged("AmountZL");
			RaisePropertyChanged("AmountTYS");

			// Runs the company kind cascade, which takes the stored period as SelectedPeriod and
			// reloads the schemas for it.
			SelectedCompanyKind = CompanyKinds.FirstOrDefault(c => c.Name == cp.CompanyKind); 

			if (cp.AccountingPeriod == null) {
				throw new ArgumentException("Nie można zainicjować kontrolki parametrami bez określonego okresu.");
			}
			if ((cp.AccountingPeriod.FinancialYearId > 0) && AccountingPeriodsAvailable) { 	 
				RaisePropertyChanged("SelectedPeriod");
			}

			// The stored range must lie inside the period. If it does, these dates replace the
			// full-period range set during the cascade.
			if (SelectedPeriod == null) {
				throw new ArgumentException("Nie odnaleziono roku obrachunkowego na podstawie zadanych parametrów.");
			}
			if (SelectedPeriod.StartDate.Date > cp.AccountingPeriod.StartDate.Date) { 
				throw new ArgumentException("Data początkowa okresu sprawozdania wykracza poza datę początkową roku obrachunkowego");
			} else {
				StartDate = cp.AccountingPeriod.StartDate;
			}
			if (SelectedPeriod.EndDate.Date < cp.AccountingPeriod.EndDate.Date) { 
				throw new ArgumentException("Data końcowa okresu sprawozdania wykracza poza datę końcową roku obrachunkowego");
			} else {
				EndDate = cp.AccountingPeriod.EndDate;
			}

			UseCompanyData = cp.UseCompanyData;
			RaisePropertyChanged("UseCompanyData");

			WithBuffer = cp.WithBuffer;
			RaisePropertyChanged("WithBuffer");

            // Structures are on when either schema name was saved. The selections are then looked
            // up by name in the lists just loaded and stay null if no match is found.
            UseCompanyStructures = !String.IsNullOrEmpty(cp.BilansSchema) || !String.IsNullOrEmpty(cp.RZiSSchema);

			if (UseCompanyStructures) {
                if (!String.IsNullOrEmpty(cp.BilansSchema)) {
                    SelectedBilansSchema = BilansSchemas.FirstOrDefault(b => b.Name == cp.BilansSchema);
                }
                if (!String.IsNullOrEmpty(cp.RZiSSchema)) {
                    SelectedRZiSSchema = RZiSSchemas.FirstOrDefault(b => b.Name == cp.RZiSSchema);
                }
            }

            OptionalKwotaB1Remove = cp.OptionalKwotaB1Remove;
			
            // The mode-dependent properties are notified last so the view reads them again now
            // that the existing parameters are set.
            RaisePropertyChanged("Preparing4New");
			RaisePropertyChanged("PreparingNewParams");
			RaisePropertyChanged("HasChanges");
			RaisePropertyChanged("SaveButtonText");
			RaisePropertyChanged("MainInformation");
			RaisePropertyChanged("WithBuffer");
			RaisePropertyChanged("AccountingPeriodsAvailable");
			RaisePropertyChanged("AccountingPeriodsEnabled");
			RaisePropertyChanged("AccountingSchemasEnabled");
			RaisePropertyChanged("OptionalKwotaB1Remove");
		}

		/// <summary>
		/// Saving is allowed only when something changed and the date checks in HasErrors pass.
		/// </summary>
		private bool CanExecuteSaveCommand()
		{
			return HasChanges && !HasErrors;
		}
		#endregion
	}


}
