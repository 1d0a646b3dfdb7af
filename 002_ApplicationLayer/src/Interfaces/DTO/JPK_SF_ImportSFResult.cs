/*
 * One import message naming its element, where MessageTypeMode tells info, success, error,
 * exception and import error apart.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class JPK_SF_ImportSFResult
    {
        public enum MessageTypeMode
        {
            Info,
            Success,
            Error,
            Exception,
            ImportError
        }

        public string ElementDescription { get; set; }

        public string ElementName { get; set; }

        public string Message { get; set; }

        public MessageTypeMode MessageType { get; set; }
    }
}
