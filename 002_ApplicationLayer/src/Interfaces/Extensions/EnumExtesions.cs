using PrilaDex.JPK_SF.Interfaces.DTO;
using System;
using System.Linq;

namespace PrilaDex.JPK_SF.Interfaces.Extensions
{
    public static class EnumExtesions
    {
        /// <summary>
        /// Returns the first JPKAmountAttribute on the enum member, or null if it has none. The
        /// value must be a named member, because otherwise GetField returns null and reading its
        /// attributes throws.
        /// </summary>
        public static JPKAmountAttribute GetJPKAmountAttribute(this Enum amountStatus)
        {
            // Get the field of the enum value
            var fieldInfo = amountStatus.GetType().GetField(amountStatus.ToString());

            // Get the attributes
            var attributes = fieldInfo.GetCustomAttributes(typeof(JPKAmountAttribute), false);

            if (!attributes.Any())
            {
                return null; // no attributes
            }

            // Return the first if there was a match.
            return (JPKAmountAttribute)attributes[0];
        }
    }
}
