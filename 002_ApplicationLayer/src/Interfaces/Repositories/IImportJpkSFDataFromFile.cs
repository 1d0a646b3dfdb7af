namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    /// <summary>
    /// Źródło danych wczytanych z pliku (nie czyszczone przy pełnym przeliczeniu)
    /// </summary>
    public interface IImportJpkSFDataFromFile<T>
    {
    }
}
