using System;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Rok obrachunkowy z systemu księgowego
    /// </summary>
    public class FinancialYear
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }
}
