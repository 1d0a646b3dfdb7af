using System;
using System.Net;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Pyta użytkownika o dane logowania do serwera proxy; null - rezygnacja.
    /// </summary>
    public delegate NetworkCredential ShowNetAuthenticateDialog(Uri uri);
}
