/*
 * Builds a one-line label for a declaration from its name, month, state, correction flag, source
 * and modification day.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public static class DeclarationExtension
    {
        #region Methods
        
        public static string GetDescription(this Declaration d)
        {
            string b = d.Buffer ? "Bufor" : "Księgi";
            string s = d.Approved ? "Zatwierdzona" : "Robocza";
            string k = d.Correction ? "_Korekta" : string.Empty;

            // For Id 7, not approved, a correction, from the buffer, this gives
            // Name_yyyy-MM_Robocza_Korekta(Bufor)yyyy-MM-dd(ID:7); the correction suffix is empty
            // otherwise.
            return $"{d.Name}_{d.Period.ToString("yyyy-MM")}_{s}{k}({b}){d.ModificationDate.ToString("yyyy-MM-dd")}(ID:{d.Id})";
        }

        #endregion
    }
}
