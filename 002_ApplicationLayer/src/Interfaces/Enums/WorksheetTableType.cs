/*
 * Tells the main worksheet table from the attachments table.
 */
namespace PrilaDex.JPK_SF.Interfaces.Enums
{
    public enum WorksheetTableType
    {
        Main,
        Attachments
    }
}
