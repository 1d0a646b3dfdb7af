namespace PrilaDex.JPK_SF.Interfaces.Services
{
    /// <summary>
    /// Wartości pozycji sprawozdania dla formuł arkusza (dostarcza ERP)
    /// </summary>
    public interface ICalculateFinancialStatementService
    {
        /// <summary>
        /// "BalanceSheet", "ProfitAndLoss", "CashFlow" lub "ChangesInEquity"
        /// </summary>
        string FinancialStatementType { get; }

        void Clear();
    }
}
