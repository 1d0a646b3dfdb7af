namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Wynik wyboru istniejącego sprawozdania do edycji
    /// </summary>
    public class JPK_SF_EditingResult
    {
        public string XMLFilePath { get; set; }

        public string XSDFilePath { get; set; }
    }
}
