/*
 * Supplies company data read from a file and keeps the first result until Clear is called.
 * GetCompanyData returns the cached object if there is one. Otherwise, when no path is set and
 * AskForData is on, it asks the UI for a path through GetFilePath. It then loads the data through
 * ImportData. SetData can place data in the cache directly, and both delegates default to the CSV
 * reader helpers but can be replaced.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using System;

namespace PrilaDex.JPK_SF.ApplicationLayer.Repositories
{
    public class CompanyDataFileRepository : ICompanyDataFormulaRepository
    {
        private IJPK_SF_DocumentContext _documentContext;
        private IJPK_SFEditorUIService _uiService;
        private CompanyData _companyData;

        public CompanyDataFileRepository(IJPK_SF_DocumentContext documentContext, IJPK_SFEditorUIService uiService)
        {
            _documentContext = documentContext ?? throw new ArgumentNullException(nameof(documentContext));
            _uiService = uiService ?? throw new ArgumentNullException(nameof(uiService));
            // The loaders are settable properties so callers can swap them; these defaults are
            // only the starting values.
            ImportData = JpkSFCsvReader.GetCompanyDataFromCsv;
            GetFilePath = JpkSFCsvReader.GetCsvFilePath;
        }

        public string FilePath { get; set; }
        public void SetData(CompanyData data)
        {
            _companyData = data;
        }
        public bool AskForData { get; set; }
        public Func<string, IJPK_SF_DocumentContext, CompanyData> ImportData { get; set; }
        public Func<IJPK_SFEditorUIService, string> GetFilePath { get; set; }
        public bool IsDataSourceAvalaible { get => !String.IsNullOrEmpty(FilePath); }

        public void Clear()
        {
            _companyData = null;
            FilePath = null;
        }

        public CompanyData GetCompanyData()
        {
            if (_companyData != null) { return _companyData; }

            // A FilePath that is already set is reused without prompting; the user is only asked
            // when AskForData is true.
            if (String.IsNullOrEmpty(FilePath) && AskForData)
            {
                FilePath = GetFilePath?.Invoke(_uiService);
            }

            // With no path, nothing is cached, so a later call can prompt again.
            if (String.IsNullOrEmpty(FilePath)) { return null; }

            // If ImportData returns null, the cache stays null and the next call imports again.
            _companyData = ImportData?.Invoke(FilePath, _documentContext);

            return _companyData;
        }
    }
}
