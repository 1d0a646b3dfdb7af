namespace PrilaDex.JPK_SF.Interfaces.Services
{
    /// <summary>
    /// Ostatnio używane pliki (dostarcza aplikacja)
    /// </summary>
    public interface IJPK_SF_LRUFileService
    {
    }
}
