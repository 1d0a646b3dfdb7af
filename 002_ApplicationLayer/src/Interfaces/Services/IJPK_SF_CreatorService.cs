/*
 * Creates a report from creation parameters, restores them from a file, checks and fills missing
 * ones, and tells whether a document is signed.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using System.Xml.Linq;

namespace PrilaDex.JPK_SF.Interfaces.Services
{
    public interface IJPK_SF_CreatorService
    {
        void CreateNewXML(JPK_SF_CreationParameters cp);

        JPK_SF_CreationParameters RestoreCreationParametersFromXml(string xmlFilePath);

        bool HasMissingParameters(IJPK_SF_DocumentContext docContext);

        void SupplementMissingParameters(JPK_SF_CreationParameters cp);

        bool IsXMLSigned(XDocument doc);
    }
}
