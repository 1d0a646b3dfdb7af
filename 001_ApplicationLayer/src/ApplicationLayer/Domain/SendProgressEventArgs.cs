/*
 * Progress event data that handlers can cancel through the inherited Cancel flag. The longer
 * constructor derives a whole-number percentage from done and total file counts.
 */
using System.ComponentModel;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Postęp wysyłki; Cancel ustawione przez odbiorcę przerywa (pomija) dalsze pliki.
    /// </summary>
    public class SendProgressEventArgs : CancelEventArgs
    {
        public string Message { get; }
        public JpkReportState JpkReportState { get; }
        public int PercentageProgress { get; set; }

        public SendProgressEventArgs(string message)
        {
            Message = message;
        }

        public SendProgressEventArgs(string message, JpkReportState jpkReportState, int filesDoneCount, int filesToDoCount)
            : this(message)
        {
            JpkReportState = jpkReportState;
            // Integer division truncates, e.g. 2 of 3 files gives 200 / 3 = 66. A zero or negative
            // total gives 0 instead of dividing by zero.
            PercentageProgress = filesToDoCount > 0 ? filesDoneCount * 100 / filesToDoCount : 0;
        }
    }
}
