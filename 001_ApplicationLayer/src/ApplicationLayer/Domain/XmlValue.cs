/*
 * Static converters that produce culture-independent text for report fields, with fixed fallback
 * values where a value is missing.
 */
using System;
using System.Globalization;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Text of optional XML elements: null leaves the element out.
    /// </summary>
    public static class XmlValue
    {
        public static string Get(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static string Get(DateTime value)
        {
            // default(DateTime) counts as missing; any other value keeps only its date part, and
            // the time is dropped.
            return value == default(DateTime) ? null : value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string Get(decimal value, bool required, bool quantity)
        {
            // Zero is left out only when the value is not required, e.g. 0 with required set gives
            // 0.00.
            if (value == 0 && !required)
            {
                return null;
            }
            // Quantities keep up to six decimals without trailing zeros (1.50 gives 1.5), while
            // amounts always show two (1.5 gives 1.50); extra digits are rounded.
            return value.ToString(quantity ? "0.######" : "0.00", CultureInfo.InvariantCulture);
        }

        public static string GetCurrency(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "PLN";
            }
            // Null or empty falls back to PLN; a leading fc_ in any letter case is stripped, e.g.
            // fc_EUR or FC_EUR give EUR.
            return value.StartsWith("fc_", StringComparison.OrdinalIgnoreCase) ? value.Substring(3) : value;
        }

        public static string GetPostOffice(string value)
        {
            return string.IsNullOrEmpty(value) ? "BRAK" : value;
        }

        public static string GetP22(string dataDopDoUzytku, string przebiegPojazdu, string liczbaGodzinUzywania)
        {
            // Any non-null argument, even an empty string, gives true; only all three null gives
            // null.
            return dataDopDoUzytku != null || przebiegPojazdu != null || liczbaGodzinUzywania != null ? "true" : null;
        }
    }
}
