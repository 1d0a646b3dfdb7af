/*
 * Immutable description of one schema file, with company kind, version, amount presentation and
 * path all fixed in the constructor; GetAllSchemasInHighestAvailableVersion returns a list of
 * these.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class JPK_SF_SchemaInfo
    {
        public JPK_SF_SchemaInfo(JPK_SFCompanyKind kind, string version, AmountPresentationStatus amountPresentation, string filePath)
        {
            Kind = kind;
            Version = version;
            AmountPresentation = amountPresentation;
            FilePath = filePath;
        }

        public JPK_SFCompanyKind Kind { get; }

        public string Version { get; }

        public AmountPresentationStatus AmountPresentation { get; }

        public string FilePath { get; }
    }
}
