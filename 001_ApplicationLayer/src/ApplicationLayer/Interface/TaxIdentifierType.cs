namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    /// <summary>
    /// Rodzaj identyfikatora podatnika (kolejność jak w Upload.ItemChoiceType).
    /// </summary>
    public enum TaxIdentifierType { NIP, PESEL }
}
