/*
 * Both methods read the name tag each AmountPresentationStatus value gets from
 * GetJPKAmountAttribute: one finds the tag a kind name ends with, the other removes it.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Extensions;
using System;
using System.Linq;

namespace PrilaDex.JPK_SF.Interfaces.Helpers
{
    /// <summary>
    /// Rozdziela nazwę rodzaju jednostki ze schematu (np. "JednostkaInnaWZlotych") na rodzaj i status prezentacji kwot
    /// </summary>
    public static class JpkCompanyKindHelper
    {
        public static AmountPresentationStatus GetAmountStatusFromUnprocessedCompanyKindName(string companyKindName)
        {
            // Distinct drops the alias InThousands, equal to ThousandPLN; the first value in enum
            // order whose tag ends the name wins.
            foreach (AmountPresentationStatus status in Enum.GetValues(typeof(AmountPresentationStatus)).Cast<AmountPresentationStatus>().Distinct())
            {
                var nameTag = status.GetJPKAmountAttribute()?.NameTag;
                if (!string.IsNullOrEmpty(nameTag) && companyKindName != null && companyKindName.EndsWith(nameTag))
                {
                    return status;
                }
            }

            // Null names, or names such as "JednostkaInna" ending in no tag, give NoAmonts.
            return AmountPresentationStatus.NoAmonts;
        }

        public static string GetCompanyKindWithoutAmountStatus(string companyKindName, AmountPresentationStatus amountStatus)
        {
            var nameTag = amountStatus.GetJPKAmountAttribute()?.NameTag;
            if (string.IsNullOrEmpty(nameTag) || companyKindName == null || !companyKindName.EndsWith(nameTag))
            {
                return companyKindName;
            }

            // E.g. "JednostkaInnaWTysiacach" with ThousandPLN loses the 10-character tag, giving
            // "JednostkaInna".
            return companyKindName.Substring(0, companyKindName.Length - nameTag.Length);
        }
    }
}
