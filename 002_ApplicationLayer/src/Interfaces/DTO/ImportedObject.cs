namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Dane wczytane z pliku; Imported ustawia usługa, która przeniosła je do sprawozdania
    /// </summary>
    public interface ImportedObject
    {
        bool Imported { get; set; }
    }
}
