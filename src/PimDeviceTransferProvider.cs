/*
 * Applies compare results to the contact stores and reports each item's outcome back to the sync
 * engine. Every new, updated or deleted item goes to the contacts sync handler kept in the engine
 * data. The item's direction flag picks whether the handler writes the right side or the left
 * side. Before writing, an update checks the target's last modified time against its recorded
 * version. PerformInit must run first, because every other method reads the engine data it stores.
 * Reporting keeps per-instance state that tags the first successful item for each Outlook client
 * kind.
 */
using System.Globalization;
using SyncLibrary;
using SyncLibrary.Framework;
using DesktopClientLib.Services;
using DeviceSync.PimSync;
using NAddrBookAccessLib;

namespace DeviceSync
{
    public class PimDeviceTransferProvider : ISyncTransferProvider
    {
        /// <summary>
        /// Set by PerformInit and cast to OlympSyncEngineData on every call to reach PimHandler, so
        /// the engine data must be of that type.
        /// </summary>
        private SyncEngineData syncEngineData;
        /// <summary>
        /// Set by ReportSyncItemResult when a client kind first succeeds, attached to that item's
        /// completion event, then reset to Unknown.
        /// </summary>
        private SyncOutlookResult outlookResult;

        /// <summary>
        /// Latches that stay true for the life of this provider, so later successes of the same
        /// client kind carry no tag.
        /// </summary>
        private bool isMSOutlookSynced = false;
        private bool isOutlookExpressSynced = false;

        /// <summary>
        /// Put before a failed contact's display name to show which client the account belongs to.
        /// </summary>
        private readonly string MSOutlook = "Outlook: ";
        private readonly string OutlookExpress = "Express: ";

        #region ISyncTransferProvider Members

        /// <summary>
        /// Items that are not PimSyncData are ignored without any report, and so is a null handler.
        /// A left-to-right item is added by its left id, otherwise by its right id. The handler's
        /// boolean becomes the reported outcome.
        /// </summary>
        public void TransferNew<T>(T data)
        {
            PimSyncData pimSyncData = data as PimSyncData;
            if(pimSyncData != null)
            {
                // These casts throw if the engine data or the handler has another type. A null
                // handler passes the cast and is checked next.
                ContactsSyncHandler handle = (ContactsSyncHandler)((OlympSyncEngineData)syncEngineData).PimHandler;
                if(handle != null)
                {
                    bool ret = false;
                    if(pimSyncData.IsLeftToRight)                        
                    {
                        ret = handle.NewEntityFound(pimSyncData.LeftId, true);
                    }
                    else
                    {                        
                        ret = handle.NewEntityFound(pimSyncData.RightId, false);
                    }

                    ReportSyncItemResult(ret, pimSyncData, SyncItemOperationType.SyncItemOperationAdd);
                }
            }
        }

        /// <summary>
        /// Before writing, this compares the target side's last modified time with the version
        /// recorded for it. If they differ, a left-to-right write still goes ahead only under
        /// SyncReminder.Outlook, and a right-to-left write only under SyncReminder.Device. In every
        /// other case the item goes to ConflictDetected and no update is made.
        /// </summary>
        public void TransferUpdate<T>(T data)
        {
            PimSyncData pimSyncData = data as PimSyncData;
            if(pimSyncData != null)
            {
                ContactsSyncHandler handle = (ContactsSyncHandler)((OlympSyncEngineData)syncEngineData).PimHandler;
                if(handle != null)
                {
                    bool ret = false;
                    if(pimSyncData.IsLeftToRight)                        
                    {
                        bool lastModifiedSatisfied = true;
                        
                        // Example: right last modified 1000 and recorded version 1200 do not
                        // match, so with reminder Always or Device this becomes a conflict, not an
                        // update.
                        if (pimSyncData.RightLastModifiedTime != pimSyncData.RightVersionW)
                        {
                            lastModifiedSatisfied = false;
                            if (this.syncEngineData.SyncReminder == SyncReminder.Outlook)
                            {
                                lastModifiedSatisfied = true;
                            }
                        }
                         
                        //diff version based on the reminder setting; Conflict Arise Otherwise.
                        if (lastModifiedSatisfied)
                        {
                            ret = handle.UpdateRight(pimSyncData.LeftId, pimSyncData.RightId, pimSyncData.VersionLeftId, pimSyncData.VersionRightId, pimSyncData.IsLeftDeleted);
                        }
                        else
                        {
                            // The final true tells the handler that the conflict arose while
                            // moving left to right.
                            ret = handle.ConflictDetected(pimSyncData.LeftId, pimSyncData.LeftLastModifiedTime, pimSyncData.RightId, pimSyncData.RightLastModifiedTime,
                                                    pimSyncData.VersionLeftId, pimSyncData.VersionRightId, true);
                        }
                    }
                    else
                    {
                        bool isLastModtimeMatched = true;
                        // This mirrors the left-to-right check, now testing the left side, which
                        // this direction would overwrite.
                        if (pimSyncData.LeftLastModifiedTime != pimSyncData.LeftVersionW)
                        {
                            isLastModtimeMatched = false;
                            if (this.syncEngineData.SyncReminder == SyncReminder.Device)
                            {
                                isLastModtimeMatched = true;
                            }
                        }                            
                       
                        if (isLastModtimeMatched)
                        {
                            // Arguments follow UpdateLeft's order: the source right ids come
                            // first, then the left ids being written.
                            ret = handle.UpdateLeft(pimSyncData.RightId, pimSyncData.LeftId, pimSyncData.VersionRightId, pimSyncData.VersionLeftId, pimSyncData.IsRightDeleted);
                        }
                        else
                        {
                            ret = handle.ConflictDetected(pimSyncData.LeftId, pimSyncData.LeftLastModifiedTime, pimSyncData.RightId, pimSyncData.RightLastModifiedTime,
                                                pimSyncData.VersionLeftId, pimSyncData.VersionRightId, false);
                        }
                    }

                    ReportSyncItemResult(ret, pimSyncData, SyncItemOperationType.SyncItemOperationUpdate);
                }
            }
        }

        /// <summary>
        /// Both checks use a case-insensitive, current-culture StartsWith. A name with a suffix,
        /// such as the user in parentheses from MAPIConnector.AccountName, therefore still matches.
        /// </summary>
        private static bool IsOutlookAccount(string accountName)
        {
            return accountName.StartsWith("Outlook Contacts",
              System.StringComparison.CurrentCultureIgnoreCase);
        }
                
        private static bool IsExpressOutlookAccount(string accountName)
        {
            return accountName.StartsWith("Outlook Express Contacts",
                System.StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Sends exactly one completion event per transferred item. A failure whose contact can be
        /// resolved is reported by the contact's prefixed display name. Every other outcome is
        /// reported by operation type. A pending client tag is attached to the event and then
        /// cleared.
        /// </summary>
        private void ReportSyncItemResult(bool isSyncSucceeded, PimSyncData pimSyncData, SyncItemOperationType type)
        {
            ContactsSyncHandler handle = (ContactsSyncHandler)((OlympSyncEngineData)syncEngineData).PimHandler;
            string prefix = string.Empty;
            if (IsOutlookAccount(handle.Connector.AccountName))
            {
                prefix = MSOutlook;
                if (isSyncSucceeded && !isMSOutlookSynced)
                {
                    outlookResult = SyncOutlookResult.Outlook;
                    isMSOutlookSynced = true;
                }
            }

            // "Outlook Express Contacts" does not start with "Outlook Contacts", so at most one of
            // these two blocks runs for any account name.
            if (IsExpressOutlookAccount(handle.Connector.AccountName))
            {
                prefix = OutlookExpress;
                if (isSyncSucceeded && !isOutlookExpressSynced)
                {
                    outlookResult = SyncOutlookResult.OutlookExpress;
                    isOutlookExpressSynced = true;
                }
            }

            // Stays null when the handler has no contact information, which sends a failure down
            // the type-based report instead of the named one.
            PSRawContact rawContact = null;
            if (handle != null && handle.ContactInformation != null)
            {
                rawContact = handle.ContactInformation.GetContactInformation(pimSyncData);
            }

            if (!isSyncSucceeded && rawContact != null)
            {
                // Example: an Express account failing on display name X gives "Express: X". For an
                // account matching neither client, the prefix is empty.
                string contactName = string.Format(CultureInfo.InvariantCulture, 
                    "{0}{1}", prefix, rawContact.structuredName.sDisplayName);

                if (outlookResult != SyncOutlookResult.Unknown)
                {
                    syncEngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.SyncItemOperationFailed, 
                            contactName, 
                           outlookResult));
                    outlookResult = SyncOutlookResult.Unknown;
                }
                else
                {
                    syncEngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.SyncItemOperationFailed, 
                            contactName)); 
                }
            }                
            else
            {
                // The tag is only ever set on a success, and successes always come here, so this
                // branch is where the tag is actually sent.
                if (outlookResult != SyncOutlookResult.Unknown)
                {
                    syncEngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(
                            isSyncSucceeded ? SyncItemOperationResult.SyncItemOperationSucceeded : SyncItemOperationResult.SyncItemOperationFailed,
                            type,
                            outlookResult));
                    outlookResult = SyncOutlookResult.Unknown; 
                }
                else
                {
                    syncEngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(
                            isSyncSucceeded ? SyncItemOperationResult.SyncItemOperationSucceeded : SyncItemOperationResult.SyncItemOperationFailed,
                            type));
                }
            }
        }

        /// <summary>
        /// Deletes through the update call for the side being changed, with empty source ids and
        /// the deleting flag set. Left-to-right removes the right entry, otherwise the left entry.
        /// The same id fills both the entry slot and the version slot.
        /// </summary>
        public void TransferDelete<T>(T data)
        {
            PimSyncData pimSyncData = data as PimSyncData;
            if (pimSyncData != null)
            {
                ContactsSyncHandler handle = (ContactsSyncHandler)((OlympSyncEngineData)syncEngineData).PimHandler;
                if(handle != null)
                {
                    bool ret = false;
                    if (pimSyncData.IsLeftToRight)
                    {
                        ret = handle.UpdateRight("", pimSyncData.RightId, "", pimSyncData.RightId, true);
                    }
                    else
                    {                        
                        ret = handle.UpdateLeft("", pimSyncData.LeftId, "", pimSyncData.LeftId, true);
                    }

                    ReportSyncItemResult(ret, pimSyncData, SyncItemOperationType.SyncItemOperationDelete);
                }
            }
        }

        /// <summary>
        /// Only stores the engine data reference. Every transfer and cleanup call depends on it, so
        /// this must run first.
        /// </summary>
        public void PerformInit(SyncEngineData engineData)
        {
            syncEngineData = engineData;
        }

        /// <summary>
        /// Tells the handler the sync ended, always passing true. If the run was canceled, it also
        /// adds a failed-items message counting total items minus succeeded items.
        /// </summary>
        public void PerformCleanup()
        {
            ContactsSyncHandler handle = (ContactsSyncHandler)((OlympSyncEngineData)syncEngineData).PimHandler;
            if(handle != null)
            {
                handle.SyncEnded(true);
            }

            if(SyncEngineHelper.Instance.IsCanceled && 
                handle != null &&
                handle.ContactInformation != null)
            {
                // Example: 50 total items with 42 successes adds a message for 8 failed items.
                handle.ContactInformation.AddFailedItemsMsg(
                    SyncFacade.Instance.Messages, 
                    SyncFacade.Instance.TotalSyncItemCount - SyncFacade.Instance.SuccessItemsCount);
            }
        }

        #endregion
    }
}
