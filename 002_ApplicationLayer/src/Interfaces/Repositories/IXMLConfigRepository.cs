using System.Xml.Linq;

namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    /// <summary>
    /// Plik konfiguracyjny XML; ścieżki elementów liczone od korzenia ("/Element/Podelement[2]")
    /// </summary>
    public interface IXMLConfigRepository
    {
        string XmlFilePath { get; }

        void OpenXMLFile(string xmlFilePath);

        void SaveXMLFile();

        void CloseXMLFile();

        XElement GetElement(string xPath);

        XElement SetElementValue(string xPath, string value);

        T GetObject<T>(string xPath);

        void SetObject<T>(string xPath, T value);
    }
}
