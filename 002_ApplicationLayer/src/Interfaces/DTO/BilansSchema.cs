namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Układ bilansu z systemu księgowego
    /// </summary>
    public class BilansSchema
    {
        public string Name { get; set; }

        public int Unit { get; set; }
    }
}
