/*
 * Reads company data; ICompanyDataFormulaRepository adds setting and clearing it.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;

namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    public interface ICompanyDataRepository
    {
        CompanyData GetCompanyData();
    }
}
