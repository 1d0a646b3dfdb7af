namespace PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator
{
    /// <summary>
    /// Wartość proponowana dla elementu; Name to nazwa elementu lub końcówka ścieżki (np. Naglowek/OkresOd).
    /// </summary>
    public class ProposedValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
