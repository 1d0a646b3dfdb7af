using PrilaDex.JPK_SF.Interfaces.DTO;

namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    /// <summary>
    /// Dane jednostki dla formuł arkusza
    /// </summary>
    public interface ICompanyDataFormulaRepository : ICompanyDataRepository, IExternalData<CompanyData>
    {
        void Clear();
    }
}
