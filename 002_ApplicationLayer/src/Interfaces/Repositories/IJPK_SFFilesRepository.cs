namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    /// <summary>
    /// Pliki sprawozdań (dostarcza aplikacja)
    /// </summary>
    public interface IJPK_SFFilesRepository
    {
    }
}
