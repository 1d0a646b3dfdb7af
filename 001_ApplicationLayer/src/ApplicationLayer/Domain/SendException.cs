using System;
using System.Collections.Generic;
using System.Net;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Odmowa bramki JPK: komunikat, kod i lista błędów z odpowiedzi.
    /// </summary>
    public class SendException : Exception
    {
        public List<string> Errors { get; }
        public short Code { get; }

        public SendException(string message, Exception innerException, List<string> errors, short code)
            : base(message, innerException)
        {
            Errors = errors ?? new List<string>();
            Code = code;
        }

        public SendException(WebException webException)
            : this(webException.Message, webException, null, 0)
        {
        }
    }
}
