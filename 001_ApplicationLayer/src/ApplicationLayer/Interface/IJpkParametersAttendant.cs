/*
 * Contract deciding whether to use the recent schema and listing the currencies for given export
 * parameters.
 */
using System.Collections.Generic;
using PrilaDex.JPK.ApplicationLayer.Domain;

namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    public interface IJpkParametersAttendant
    {
        bool UseRecentSchema();

        IEnumerable<string> GetCurrencies(JpkExportParams parameters);
    }
}
