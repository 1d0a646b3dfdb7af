using System.Collections.Generic;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Pola sprawozdania (XPath) z nazwą i NIP jednostki, sprawdzane przy otwieraniu
    /// </summary>
    public class XmlValidationParams
    {
        public List<XmlValidationField> FieldsToValidate { get; set; } = new List<XmlValidationField>();
    }
}
