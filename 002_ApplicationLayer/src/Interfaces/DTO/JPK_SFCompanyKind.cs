/*
 * Immutable pair of a company kind code and its description, fixed by the constructor.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class JPK_SFCompanyKind
    {
        public JPK_SFCompanyKind(string kind, string description)
        {
            Kind = kind;
            Description = description;
        }

        public string Kind { get; }

        public string Description { get; }
    }
}
