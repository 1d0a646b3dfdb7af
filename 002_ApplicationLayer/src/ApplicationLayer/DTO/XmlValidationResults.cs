using System.Collections.Generic;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Wyniki walidacji; Accepted ustawia odbiorca zdarzenia, gdy mimo błędów dokument ma zostać zapisany
    /// </summary>
    public class XmlValidationResults : List<XmlValidationResult>
    {
        public bool Accepted { get; set; }
        public bool BeforeSaveValidation { get; set; }
    }
}
