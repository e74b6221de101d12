// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the result of one handled
// item.
using System;

namespace SyncLibrary.Framework
{
    /// <summary>
    /// Carries the result of one handled item.
    /// </summary>
    public class SyncItemRunCompletedEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncItemRunCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="result">The result.</param>
        public SyncItemRunCompletedEventArgs(SyncItemOperationResult result)
        {
            SyncItemOperationResult = result;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncItemRunCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="message">The message, such as the name of the item.</param>
        public SyncItemRunCompletedEventArgs(SyncItemOperationResult result, string message)
            : this(result)
        {
            Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncItemRunCompletedEventArgs"/> class for
        /// an item that was skipped because its file exists.
        /// </summary>
        /// <param name="fileName">The name of the item.</param>
        /// <param name="skippedUri">The file that was kept.</param>
        public SyncItemRunCompletedEventArgs(string fileName, Uri skippedUri)
            : this(SyncItemOperationResult.Skipped, fileName)
        {
            SkippedUri = skippedUri;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncItemRunCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="message">The message, such as the name of the item.</param>
        /// <param name="outlookResult">The address book that was synced.</param>
        public SyncItemRunCompletedEventArgs(SyncItemOperationResult result, string message, SyncOutlookResult outlookResult)
            : this(result, message)
        {
            OutlookResult = outlookResult;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncItemRunCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="operationType">What was done to the item.</param>
        public SyncItemRunCompletedEventArgs(SyncItemOperationResult result, SyncItemOperationType operationType)
            : this(result)
        {
            OperationType = operationType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncItemRunCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="operationType">What was done to the item.</param>
        /// <param name="outlookResult">The address book that was synced.</param>
        public SyncItemRunCompletedEventArgs(SyncItemOperationResult result, SyncItemOperationType operationType, SyncOutlookResult outlookResult)
            : this(result, operationType)
        {
            OutlookResult = outlookResult;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the result.
        /// </summary>
        public SyncItemOperationResult SyncItemOperationResult { get; private set; }

        /// <summary>
        /// Gets the message, such as the name of the item.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets what was done to the item.
        /// </summary>
        public SyncItemOperationType OperationType { get; private set; }

        /// <summary>
        /// Gets the address book that was synced, or None.
        /// </summary>
        public SyncOutlookResult OutlookResult { get; private set; }

        /// <summary>
        /// Gets the file that was kept when the item was skipped.
        /// </summary>
        public Uri SkippedUri { get; private set; }

        #endregion Properties
    }
}
