using PrilaDex.JPK_SF.Interfaces.Services;
using System.Xml.Schema;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    /// <summary>
    /// Kompiluje schemat sprawozdania z importami czytanymi z katalogu "Imports" obok schematu (bez sieci)
    /// </summary>
    public class SchemaSetSource : ISchemaSetSource
    {
        public XmlSchemaSet GetSchemaSet(string xsdFilePath)
        {
            var schemaSet = new XmlSchemaSet { XmlResolver = new OfflineXmlResolver(xsdFilePath) };
            schemaSet.Add(null, xsdFilePath);
            schemaSet.Compile();
            return schemaSet;
        }
    }
}
