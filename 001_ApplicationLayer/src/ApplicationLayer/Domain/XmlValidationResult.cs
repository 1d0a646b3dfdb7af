/*
 * Reports the outcome of an XML validation as a status with an optional message and exception. All
 * values are set once in the constructor and are read-only afterwards.
 */
using PrilaDex.JPK.ApplicationLayer.Helpers;

using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class XmlValidationResult
    {
        #region Properties
        public Status ValidationStatus { get; }
        public string ValidationMessage { get; }
        public Exception ValidationException { get; }
        #endregion

        #region Constructors
        public XmlValidationResult(Status validationStatus, string validationMessage = null, Exception validationException = null)
        {
            ValidationStatus = validationStatus;
            ValidationMessage = validationMessage;
            ValidationException = validationException;
        }

        #endregion

        #region Enums
        /// <summary>
        /// ValidationError and ExecutionError are separate, so a caller can tell whether the
        /// document failed validation or the validation itself could not run.
        /// </summary>
        public enum Status
        {
            Success,
            ValidationError,
            ExecutionError,
            Canceled
        }
        #endregion
    }
}
