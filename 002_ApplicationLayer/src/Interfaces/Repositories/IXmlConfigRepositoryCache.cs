/*
 * Gets config repositories by file name and optional version; closes one or all.
 */
namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    public interface IXmlConfigRepositoryCache
    {
        IXMLConfigRepository Get(string fileName, string fileVersion = null);

        void Close(string fileName);

        void CloseAll();

        string GetConfigVersionFromDirectory(string directory);
    }
}
