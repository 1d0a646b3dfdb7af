namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    public interface IJPK_SFSchemaRepository
    {
        /// <summary>
        /// Katalog z podkatalogami wersji schematów (np. "1-0", "1-2")
        /// </summary>
        string SchemaBaseDirectoryPath { get; }
    }
}
