/*
 * Adds no members to JPK_SF_CreationParameters; the second constructor passes an existing
 * parameter set on to the base constructor.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Wynik okna parametrów sprawozdania
    /// </summary>
    public class JPK_SF_CreationResult : JPK_SF_CreationParameters
    {
        public JPK_SF_CreationResult()
        {
        }

        public JPK_SF_CreationResult(JPK_SF_CreationParameters source) : base(source)
        {
        }
    }
}
