/*
 * Serializable snapshot of a report's sending state. It is either built from a JpkReportRecord or
 * created empty for a deserializer to fill.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Stan wysyłki raportu JPK (zapisywany w pliku *.xml.state w folderze Bramka).
    /// </summary>
    [Serializable]
    public class JpkReportState
    {
        public string FileName { get; set; }
        public string ReferenceNumber { get; set; }
        public ControlType Control { get; set; }
        public JpkStatus InternalState { get; set; }
        public short Code { get; set; }
        public string Description { get; set; }
        public string Details { get; set; }
        public DateTime? StartSendingDate { get; set; }
        public DateTime? SentDate { get; set; }
        public string Module { get; set; }
        public string Repository { get; set; }

        /// <summary>
        /// Parameterless constructor needed by serializers that create an empty instance before
        /// setting properties.
        /// </summary>
        public JpkReportState()
        {
        }

        /// <summary>
        /// Copies seven record fields. Details, SentDate, Module and Repository have no counterpart
        /// on the record and stay null until set separately.
        /// </summary>
        public JpkReportState(JpkReportRecord jpkReportRecord)
        {
            FileName = jpkReportRecord.FileName;
            ReferenceNumber = jpkReportRecord.ReferenceNumber;
            Control = jpkReportRecord.Control;
            InternalState = jpkReportRecord.InternalState;
            Code = jpkReportRecord.Code;
            Description = jpkReportRecord.Description;
            StartSendingDate = jpkReportRecord.StartSendingDate;
        }
    }
}
