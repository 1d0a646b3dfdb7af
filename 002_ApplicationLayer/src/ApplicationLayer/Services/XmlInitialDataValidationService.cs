/*
 * Checks whether an XML document belongs to the company returned by the company data repository,
 * after loading the document's basic data through the data service.
 */
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class XmlInitialDataValidationService : IXmlInitialDataValidationService
    {
        private ICompanyDataRepository companyRepository;
        private IJPK_SF_DataService jpksfDataService;

        public XmlInitialDataValidationService(ICompanyDataRepository companyRepository, IJPK_SF_DataService dataService)
        {
            this.companyRepository = companyRepository;
            jpksfDataService = dataService;
        }

        public bool IsSameCompany(string xmlPath, string xsdPath)
        {
            // This call must come first, because the ForOpenedDocument properties below are read
            // from what it loads.
            jpksfDataService.FetchBasicData(xmlPath, xsdPath);
            var checkedCompanyName = jpksfDataService.CompanyNameForOpenedDocument;
            var checkedCompanyNip = jpksfDataService.CompanyNIPForOpenedDocument;
            var erpCompany = companyRepository.GetCompanyData();
            // An empty name or NIP in the document counts as a match. The repository's NIP is
            // trimmed and stripped of dashes and spaces, e.g. "123-456 78 90" becomes
            // "1234567890", while the document's NIP and both names are compared exactly, case
            // included.
            if ((!string.IsNullOrEmpty(checkedCompanyName) && checkedCompanyName != erpCompany.Name)
                || (!string.IsNullOrEmpty(checkedCompanyNip) && checkedCompanyNip != erpCompany.Nip.Trim().Replace("-", "").Replace(" ", "")))
            {
                return false;
            }

            return true;
        }
    }
}
