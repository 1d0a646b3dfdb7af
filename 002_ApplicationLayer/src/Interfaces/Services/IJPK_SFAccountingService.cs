/*
 * A FinancialYear Id from GetFinancialYears keys both layout queries, profit and loss and balance
 * sheet.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using System.Collections.Generic;

namespace PrilaDex.JPK_SF.Interfaces.Services
{
    /// <summary>
    /// Dane systemu księgowego (dostarcza ERP)
    /// </summary>
    public interface IJPK_SFAccountingService
    {
        IEnumerable<FinancialYear> GetFinancialYears();

        IEnumerable<RZiSSchema> GetRZiSSchemas(int financialYearId);

        IEnumerable<BilansSchema> GetBilansSchemas(int financialYearId);
    }
}
