/*
 * Event data carrying a UserMessage to show, plus a settable UserResponse that a handler fills in
 * with the user's answer.
 */
using System;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    public class UserMessageEventArgs : EventArgs
    {
        public UserMessageEventArgs(UserMessage um)
        {
            this.Message = um;
        }

        public UserMessage Message { get; }

        public UserResponse UserResponse { get; set; }
    }
}
