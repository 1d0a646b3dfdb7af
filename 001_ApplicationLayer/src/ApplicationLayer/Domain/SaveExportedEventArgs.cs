/*
 * Event data pairing a saved report record with a declaration id; both are read-only, though the
 * record stays mutable.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class SaveExportedEventArgs : EventArgs
    {
        public JpkReportRecord Record { get; }
        public int DeclarationId { get; }

        public SaveExportedEventArgs(JpkReportRecord record, int declarationId)
        {
            Record = record;
            DeclarationId = declarationId;
        }
    }
}
