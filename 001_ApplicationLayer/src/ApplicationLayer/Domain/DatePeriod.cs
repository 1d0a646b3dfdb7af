/*
 * Holds a named start-to-end date range and formats it for display as the name followed by both
 * dates in short date form.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class DatePeriod
    {
        public DatePeriod(string name, DateTime startDate, DateTime endDate)
        {
            Name = name;
            StartDate = startDate;
            EndDate = endDate;
        }


        /// <summary>
        /// Defaults to an empty name spanning DateTime.MinValue to DateTime.MaxValue, so the period
        /// covers every representable date.
        /// </summary>
        public DatePeriod()
        {
            Name = String.Empty;
            StartDate = DateTime.MinValue;
            EndDate = DateTime.MaxValue;
        }

        public string Name { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public override string ToString()
        {
            return $"{Name}  ({StartDate.ToShortDateString()} - {EndDate.ToShortDateString()})";
        }
    }
}
