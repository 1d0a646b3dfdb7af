/*
 * Statement position value from a file, carrying the ImportedObject flag.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class ImportedFinancialStatementValue : FinancialStatementValue, ImportedObject
    {
        public bool Imported { get; set; }
    }
}
