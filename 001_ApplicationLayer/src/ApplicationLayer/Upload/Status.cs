/*
 * Data shape for a processing status: code, description, details, the Upo text and a timestamp.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    public class Status
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Details { get; set; }
        public string Upo { get; set; }
        public DateTime Timestamp { get; set; }


    }
}
