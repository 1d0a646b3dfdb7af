/*
 * The ref parameters let GetRedirection swap both the config repository and the element name in
 * place.
 */
using PrilaDex.JPK_SF.Interfaces.Repositories;

namespace PrilaDex.JPK_SF.Interfaces.Services
{
    public interface IXmlConfigRedirectionService
    {
        bool GetRedirection(string xmlPath, ref IXMLConfigRepository configRepository, ref string redirectedElement);
    }
}
