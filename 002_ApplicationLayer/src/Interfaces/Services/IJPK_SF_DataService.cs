/*
 * Company name and NIP of the opened report, which FetchBasicData reads.
 */
namespace PrilaDex.JPK_SF.Interfaces.Services
{
    public interface IJPK_SF_DataService
    {
        string CompanyNameForOpenedDocument { get; }

        string CompanyNIPForOpenedDocument { get; }

        bool FetchBasicData(string documentPath, string xsdPath);
    }
}
