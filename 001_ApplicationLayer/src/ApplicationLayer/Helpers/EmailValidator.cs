/*
 * Accepts an address only when it is non-empty and passes the data-annotations email format check.
 */
using System.ComponentModel.DataAnnotations;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    public static class EmailValidator
    {
        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrEmpty(email) && new EmailAddressAttribute().IsValid(email);
        }
    }
}
