/*
 * Mutable event data holding a send status, an operation duration and an exception.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class SendFinalizeEventArgs : EventArgs
    {
        public SendStatus Status { get; set; }
        public TimeSpan OperationTime { get; set; }
        public Exception Exception { get; set; }
    }
}
