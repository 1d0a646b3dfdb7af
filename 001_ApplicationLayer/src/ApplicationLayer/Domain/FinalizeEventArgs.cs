/*
 * Mutable event data holding an export status, a folder, a GUI flag and an exception.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class FinalizeEventArgs : EventArgs
    {
        public ExportStatus Status { get; set; }
        public string Folder { get; set; }
        public bool ShowGUI { get; set; }
        public Exception Exception { get; set; }
    }
}
