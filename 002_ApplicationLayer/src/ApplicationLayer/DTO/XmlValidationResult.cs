/*
 * One validation message tied to the category and XML row it concerns; ToString gives the message,
 * or null when no event is set.
 */
using System.Xml.Schema;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    public class XmlValidationResult
    {
        public ValidationEventArgs ValidationEventResult { get; set; }
        public MainElementData MainElementData { get; set; }
        public XElemRow XElementRow { get; set; }

        public override string ToString()
        {
            return ValidationEventResult?.Message;
        }
    }
}
