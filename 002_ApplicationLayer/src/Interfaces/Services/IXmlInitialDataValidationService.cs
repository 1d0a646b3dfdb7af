/*
 * Checks whether a report, read with its schema, belongs to the same company.
 */
namespace PrilaDex.JPK_SF.Interfaces.Services
{
    public interface IXmlInitialDataValidationService
    {
        bool IsSameCompany(string xmlPath, string xsdPath);
    }
}
