using System.Xml.Schema;

namespace PrilaDex.JPK_SF.Interfaces.Services
{
    public interface ISchemaSetSource
    {
        /// <summary>
        /// Skompilowany zestaw schematów dla pliku XSD (z importami)
        /// </summary>
        XmlSchemaSet GetSchemaSet(string xsdFilePath);
    }
}
