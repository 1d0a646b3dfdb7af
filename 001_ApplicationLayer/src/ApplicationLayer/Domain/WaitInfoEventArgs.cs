/*
 * Mutable event data pairing a show-or-hide flag with a wait message text.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class WaitInfoEventArgs : EventArgs
    {
        public bool Show { get; set; }
        public string Text { get; set; }
    }
}
