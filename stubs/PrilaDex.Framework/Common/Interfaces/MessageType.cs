// Stand-in for the framework's PrilaDex.Common.Interfaces.MessageType: the kinds of message its callers report.
namespace PrilaDex.Common.Interfaces
{
    public enum MessageType
    {
        Information,
        Warning,
        Error,
        Info
    }
}
