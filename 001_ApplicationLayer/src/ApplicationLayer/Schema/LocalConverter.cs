/*
 * Formats a date as yyyy-MM-dd text and drops any time part. It returns null for
 * DateTime.MinValue, DateTime.MaxValue and exactly midnight 1900-01-01, which all mean not set.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    class LocalConverter
    {
        public static string GetDateStringOrNullIfNotSet(DateTime date)
        {
            DateTime date19000101 = new DateTime(1900, 1, 1);
            if (date == DateTime.MinValue ||
                date == DateTime.MaxValue ||
                date == date19000101)
            {
                return null;
            }
            return date.ToString("yyyy-MM-dd");
        }
    }
}
