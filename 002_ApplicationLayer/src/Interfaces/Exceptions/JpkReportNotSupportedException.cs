/*
 * The parameterless constructor supplies a fixed Polish message about an unsupported report kind;
 * the other passes its own message.
 */
using System;

namespace PrilaDex.JPK_SF.Interfaces.Exceptions
{
    /// <summary>
    /// Plik nie jest obsługiwanym sprawozdaniem JPK_SF
    /// </summary>
    public class JpkReportNotSupportedException : Exception
    {
        public JpkReportNotSupportedException() : base("Nieobsługiwany rodzaj sprawozdania.")
        {
        }

        public JpkReportNotSupportedException(string message) : base(message)
        {
        }
    }
}
