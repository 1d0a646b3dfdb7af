/*
 * Event data that hands export parameters to handlers; a handler may set Detected, which starts
 * false.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class DetectDataEventArgs : EventArgs
    {
        public JpkExportParams Parameters { get; }
        public bool Detected { get; set; }

        public DetectDataEventArgs(JpkExportParams parameters)
        {
            Parameters = parameters;
        }
    }
}
