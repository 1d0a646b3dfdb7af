/*
 * One statement position keyed by PositionNumber with current, previous and transformed previous
 * amounts; ImportedFinancialStatementValue adds an import flag.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Wartości pozycji sprawozdania finansowego
    /// </summary>
    public class FinancialStatementValue
    {
        public string PositionNumber { get; set; }

        public decimal CurrentValue { get; set; }

        public decimal PreviousValue { get; set; }

        public decimal TransformedPreviousValue { get; set; }

        public string PositionDescription { get; set; }
    }
}
