/*
 * Settings for sending reports: document and metadata folders, an archival folder list,
 * authorization and gate choice, control type, and the location and name of a certificate store.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class SendJpkSettings
    {
        public SendJpkSettings()
        {
            // Starts with an empty list so callers can add items without a null check; the public
            // setter can still assign null.
            DocumentsPathsArchivalList = new List<ArchivalPath>();
        }

        public string DocumentsPath { get; set; }

        public string MetadataDocumentsPath { get; set; }

        public string SignedMetadataDocumentsPath { get; set; }

        public AuthorizationType Authorization { get; set; }

        public GateType GateType { get; set; }

        public ControlType ControlType { get; set; }

        public StoreLocation StoreLocation { get; set; }

        public StoreName StoreName { get; set; }

        public List<ArchivalPath> DocumentsPathsArchivalList { get; set; }
    }
}
