/*
 * Company data from a file, carrying the ImportedObject flag.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class ImportedCompanyData : CompanyData, ImportedObject
    {
        public bool Imported { get; set; }
    }
}
