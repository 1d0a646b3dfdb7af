/*
 * Reports the outcome of an Excel export as a status with an optional message and exception. All
 * three values are fixed in the constructor, so a result cannot change after creation.
 */
using PrilaDex.JPK.ApplicationLayer.Helpers;

using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExcelExportResult
    {
        #region Properties
        public Status ExportStatus { get; }
        public string ExportMessage { get; }
        public Exception ExportException { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Message and exception default to null, so a plain success needs only the status.
        /// </summary>
        public ExcelExportResult(Status exportStatus, string exportMessage = null, Exception exportException = null)
        {
            ExportStatus = exportStatus;
            ExportMessage = exportMessage;
            ExportException = exportException;
        }

        #endregion

        #region Enums
        public enum Status
        {
            Success,
            Error,
            Canceled
        }
        #endregion
    }
}
