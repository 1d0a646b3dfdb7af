// Part of the JpkGate stand-in: one upload session, from InitUploadSigned to its status.
using System.Collections.Generic;
using System.Xml.Linq;

namespace JpkGate
{
    public class GateSession
    {
        public string ReferenceNumber { get; set; }
        /// <summary>The Document element of the InitUpload metadata.</summary>
        public XElement Document { get; set; }
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
        /// <summary>FileSignature elements of the parts by the blob names given out.</summary>
        public Dictionary<string, XElement> Parts { get; } = new Dictionary<string, XElement>();
        public Dictionary<string, byte[]> Blobs { get; } = new Dictionary<string, byte[]>();
        /// <summary>Status after FinishUpload (Code, Description, Details, Upo, Timestamp); null before.</summary>
        public object Status { get; set; }
    }
}
