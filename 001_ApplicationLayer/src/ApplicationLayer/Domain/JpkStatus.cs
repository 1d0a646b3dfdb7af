using PrilaDex.JPK.ApplicationLayer.Helpers;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// StringValue holds the label shown for each purpose. The _Null member, value 0, is the
    /// default when nothing is set.
    /// </summary>
    public enum JpkSubmittingPurpose
    {
        [StringValue("")]
        JpkSubmittingPurpose_Null = 0,
        /// <summary>
        /// Złożenie
        /// </summary>
        [StringValue("Złożenie")]
        Submit = 1,
        /// <summary>
        /// Korekta
        /// </summary>
        [StringValue("Korekta")]
        Correction = 2
    }

    /// <summary>
    /// Every status has an explicit number, so adding a member does not shift the others. Created
    /// has no label, like JpkStatus_Null.
    /// </summary>
    public enum JpkStatus
    {
        [StringValue("")]
        JpkStatus_Null = 0,
        /// <summary>
        /// Jpk utworzony
        /// </summary>
        [StringValue("")]
        Created = 1,
        /// <summary>
        /// Jpk utwoprzony-wyslano do GW i jest poprawny
        /// </summary>
        [StringValue("Poprawny")]
        Verified = 2,
        /// <summary>
        /// Jpk w przetwarzaniu
        /// </summary>
        [StringValue("Przetwarzany")]
        Sent = 3,
        /// <summary>
        /// Jpk potwierdzony
        /// </summary>
        [StringValue("Potwierdzony")]
        Confirmed = 4,
        /// <summary>
        /// Jpk błędny
        /// </summary>
        [StringValue("Błędny")]
        Error = 5,
        /// <summary>
        /// Jpk wysyłany
        /// </summary>
        [StringValue("Wysyłany")]
        Sending = 6,

        /// <summary>
        /// Jpk niewysłany
        /// </summary>
        [StringValue("Niewysłany")]
        Unsend = 7,

        /// <summary>
        /// Jpk, który wystąpił jako duplikat na repozytorium
        /// </summary>
        [StringValue("Duplikat")]
        Duplicate = 8,

        /// <summary>
        /// Jpk dla którego wystąpił problem z autoryzacją na repozytorium
        /// </summary>
        [StringValue("Błąd autoryzacji")]
        AuthorizationError = 9
    }
}
