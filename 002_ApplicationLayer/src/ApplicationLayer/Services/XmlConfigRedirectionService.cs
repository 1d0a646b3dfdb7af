/*
 * Follows redirections between XML config repositories. A "Parent" element under the given path
 * names another config. The method swaps configRepository for that config at the same version as
 * the current file's directory. It may rewrite the first path segment to a BaseElement and then
 * recurses until no further redirection applies. Both ref parameters carry the final repository
 * and element back to the caller.
 */
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class XmlConfigRedirectionService : IXmlConfigRedirectionService
    {
        private IXmlConfigRepositoryCache configRepositoryCache;
        public XmlConfigRedirectionService(IXmlConfigRepositoryCache configRepositoryCache)
        {
            this.configRepositoryCache = configRepositoryCache;
        }
        public bool GetRedirection(string xmlPath, ref IXMLConfigRepository configRepository, ref string redirectedElement)
        {
            // E.g. xmlPath "/A/B" looks up "/A/B/Parent".
            var xElement = configRepository.GetElement(xmlPath + "/Parent");
            if (xElement == null || xElement.Parent == null)
            {
                return false;
            }
            
            // An empty path needs the Parent element directly under a "Config" element; a
            // non-empty path must end with the name of Parent's parent element, ignoring case.
            if (string.IsNullOrEmpty(xmlPath) && !string.Equals(xElement.Parent.Name.LocalName, "Config", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            
            if (!string.IsNullOrEmpty(xmlPath) && !xmlPath.EndsWith(xElement.Parent.Name.LocalName, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (xElement.HasAttributes && xElement.Attribute("BaseElement") != null )
            {
                // Without a BaseElement attribute, redirectedElement keeps whatever value it had
                // on entry.
                redirectedElement = xElement.Attribute("BaseElement").Value;
            }

            var configRepoVersion = configRepositoryCache.GetConfigVersionFromDirectory(configRepository.XmlFilePath);
            configRepository = configRepositoryCache.Get(xElement.Value, configRepoVersion);

            if (!string.IsNullOrEmpty(redirectedElement))
            {
                // Example: "/A/B/C" with BaseElement "X" splits into "", "A", "B", "C"; starting
                // at index 2 gives "/X/B/C".
                var xmlPathSplit = xmlPath.Split('/');
                xmlPath = "/" + redirectedElement;
                for (int i = 2; i < xmlPathSplit.Length; i++)
                {
                    xmlPath += "/" + xmlPathSplit[i];
                }
            }

            GetRedirection(xmlPath, ref configRepository, ref redirectedElement);

            // True means at least one redirection was applied, however many the recursion added.
            return true;
        }
    }
}
