namespace PrilaDex.JPK_SF.Interfaces.Services
{
    /// <summary>
    /// Kontekst pracy edytora (dostarcza aplikacja)
    /// </summary>
    public interface IJPK_SFEditorWorkContext
    {
        /// <summary>
        /// Czy wolno pobierać dane z systemu księgowego
        /// </summary>
        bool FetchingFKDataAllowed { get; }
    }
}
