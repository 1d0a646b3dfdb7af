/*
 * XML resolver that sends relative schema references to a local "Imports" folder next to the
 * default path, keeping only the referenced file name.
 */
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using System;
using System.IO;
using System.Xml;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class OfflineXmlResolver : System.Xml.XmlUrlResolver
    {
        public string defaultPath;

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            // With no base URI, as for the top-level document, the URI resolves normally.
            if (baseUri != null)
            {
                string[] splitted = relativeUri.Split('/');
                // Example: defaultPath "C:\s\1-0\a.xsd" and relativeUri "../common/b.xsd" resolve
                // to "C:\s\1-0\Imports\b.xsd".
                relativeUri = Path.Combine(Directory.GetParent(defaultPath)?.ToString(), "Imports", splitted[splitted.Length - 1]);
            }

            return base.ResolveUri(baseUri, relativeUri);
        }

        public OfflineXmlResolver(String path)
        {
            defaultPath = path;
        }
    }
}
