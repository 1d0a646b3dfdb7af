using System;
using System.Collections.Generic;
using System.Net;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Odmowa bramki JPK: komunikat i kod z odpowiedzi (lista błędów odpowiedzi nie jest dalej czytana).
    /// </summary>
    public class SendException : Exception
    {
        public short Code { get; }

        public SendException(string message, Exception innerException, List<string> errors, short code)
            : base(message, innerException)
        {
            Code = code;
        }

        public SendException(WebException webException)
            : this(webException.Message, webException, null, 0)
        {
        }
    }
}
