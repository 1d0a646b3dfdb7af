namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Układ rachunku zysków i strat z systemu księgowego
    /// </summary>
    public class RZiSSchema
    {
        public string Name { get; set; }

        public int Unit { get; set; }
    }
}
