/*
 * Accounting period data, either set property by property or copied at construction from a
 * FinancialYear, whose Id becomes FinancialYearId.
 */
using System;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class AccountingPeriod
    {
        public AccountingPeriod()
        {
        }

        /// <summary>
        /// financialYear must not be null; its values are copied once, not linked.
        /// </summary>
        public AccountingPeriod(FinancialYear financialYear)
        {
            FinancialYearId = financialYear.Id;
            Name = financialYear.Name;
            StartDate = financialYear.StartDate;
            EndDate = financialYear.EndDate;
        }

        public int FinancialYearId { get; set; }

        public string Name { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }
}
