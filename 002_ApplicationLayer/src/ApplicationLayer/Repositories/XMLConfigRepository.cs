/*
 * Loads an XML file into memory, reads and writes elements addressed by slash-separated paths from
 * the root, and saves back to the path it was loaded from. OpenXMLFile must run first; until then,
 * or after CloseXMLFile, lookups return null and SaveXMLFile does nothing. Every lookup goes
 * through FindElement, which matches each step by local name and a 1-based index. Setters create
 * missing elements and getters do not. SetObject replaces the located element with a serialized
 * object that keeps the same local name.
 */
using PrilaDex.JPK_SF.ApplicationLayer.Extensions;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PrilaDex.JPK_SF.ApplicationLayer.Repositories
{
    /// <summary>
    /// Plik konfiguracyjny XML. Ścieżki liczone są od korzenia ("/XmlGeneratorParams", "/tns:Bilans/Dane/dtsf:KwotaA[2]"),
    /// kroki porównywane po nazwie lokalnej (prefiksy pomijane), indeksy [n] od 1.
    /// </summary>
    public class XMLConfigRepository : IXMLConfigRepository
    {
        private XDocument xmlDocument;

        public string XmlFilePath { get; private set; }

        public void OpenXMLFile(string xmlFilePath)
        {
            xmlDocument = XDocument.Load(xmlFilePath);
            // The path is set only after Load returns, so a file that fails to load leaves both
            // the document and the path as they were.
            XmlFilePath = xmlFilePath;
        }

        public void SaveXMLFile()
        {
            xmlDocument?.Save(XmlFilePath);
        }

        public void CloseXMLFile()
        {
            xmlDocument = null;
        }

        public XElement GetElement(string xPath)
        {
            return FindElement(xPath, false);
        }

        public XElement SetElementValue(string xPath, string value)
        {
            var element = FindElement(xPath, true);
            // A null value is stored as empty text. Assigning Value replaces any child nodes of
            // the element with that text.
            element.Value = value ?? string.Empty;
            return element;
        }

        public T GetObject<T>(string xPath)
        {
            return GetElement(xPath).FromXElement<T>();
        }

        public void SetObject<T>(string xPath, T value)
        {
            var element = FindElement(xPath, true);
            element.ReplaceWith(value.ToXElement(element.Name.LocalName));
        }

        private XElement FindElement(string xPath, bool create)
        {
            var element = xmlDocument?.Root;
            // Empty segments are dropped, so a leading slash, doubled slashes and a null path are
            // all accepted. A null or empty path returns the root itself.
            foreach (var step in (xPath ?? string.Empty).Split('/').Where(s => s.Length > 0))
            {
                if (element == null)
                    return null;

                // Any prefix is discarded and the index defaults to 1. For example,
                // "tns:KwotaA[2]" gives name KwotaA and index 2, and "Dane" gives index 1.
                var match = Regex.Match(step, @"^(?:[^:\[]*:)?([^\[]+)(?:\[(\d+)\])?$");
                var name = match.Groups[1].Value;
                var index = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 1;

                var found = element.Elements().Where(e => e.Name.LocalName == name).ToList();
                if (found.Count < index)
                {
                    if (!create)
                        return null;

                    // When creating, missing siblings are appended after all existing children,
                    // with the bare local name and no namespace. For example, with two KwotaA
                    // present and [4] requested, two empty KwotaA elements are added and the
                    // fourth is used.
                    for (var i = found.Count; i < index; i++)
                    {
                        found.Add(new XElement(name));
                        element.Add(found[i]);
                    }
                }
                element = found[index - 1];
            }
            return element;
        }
    }
}
