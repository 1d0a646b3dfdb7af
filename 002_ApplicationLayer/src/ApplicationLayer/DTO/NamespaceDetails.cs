namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Przestrzeń nazw schematu sprawozdania; IsMandatory dla przestrzeni elementu głównego
    /// </summary>
    public class NamespaceDetails
    {
        public string Namespace { get; set; }

        public bool IsMandatory { get; set; }
    }
}
