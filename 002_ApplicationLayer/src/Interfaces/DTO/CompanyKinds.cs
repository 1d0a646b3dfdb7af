namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Nazwy rodzajów jednostek, dla których twórca sprawozdania ustala wartości szczególne
    /// </summary>
    public static class CompanyKinds
    {
        /// <summary>Jednostka sporządzająca sprawozdanie z terminem płatności (TerminPlatnosci = koniec okresu)</summary>
        public const string Optional = "Optional";
    }
}
