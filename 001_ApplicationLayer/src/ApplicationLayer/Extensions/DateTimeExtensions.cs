using System;
using System.Linq;

namespace PrilaDex.JPK.ApplicationLayer.Extensions
{
    public static class DateTimeExtensions
    {

        /// <summary>
        /// Gets the last day of month.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static DateTime GetLastDayOfMonth(this DateTime dateTime)
        {
            // Starting from day 1 keeps AddMonths from clamping a late day. For example, any day
            // in a leap-year February ends on the 29th.
            var fistDayOfNexrMonth = new DateTime(dateTime.Year, dateTime.Month, 1);
            fistDayOfNexrMonth = fistDayOfNexrMonth.AddMonths(1);

            var lastDayOfMonth = fistDayOfNexrMonth.AddDays(-1);

            // Result is midnight with Kind Unspecified; the time and Kind of the input are
            // dropped.
            return lastDayOfMonth;
        }

        /// <summary>
        /// Gets the first day of month.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static DateTime GetFirstDayOfMonth(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, 1);
        }

        /// <summary>
        /// Integer division: months 1-3 give 1, 4-6 give 2, 10-12 give 4.
        /// </summary>
        public static int GetQuarter(this DateTime datetime)
        {
            //Basic way to get the Quarter from a DateTime
            return (datetime.Month + 2) / 3;

        }
    }
}
