/*
 * An immutable message for the user, holding its text, a MessageType and the PossibleActions
 * offered. The type defaults to Information and the actions to OK.
 */
using System;
using System.Diagnostics;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    [DebuggerDisplay("{Message}, {Type}")]
    public class UserMessage
    {
        public UserMessage(string msg, MessageType type = MessageType.Information, PossibleActions pa = PossibleActions.OK)
        {
            this.Message = msg;
            this.Type = type;
            this.PossibleActions = pa;
        }

        public string Message { get; }

        public MessageType Type { get; }

        public PossibleActions PossibleActions { get; }
    }
}
