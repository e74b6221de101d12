/*
 * Caches the raw contact behind each compared sync item, so that items GetContactInformation is
 * never asked for can be listed by display name when the run ends. EvaluateContactInformation must
 * run first: it clears both tables, marks every item unhandled and reads each contact from the
 * device or the connector into contactTable. GetContactInformation returns the cached copy and
 * marks the item handled. AddFailedItemsMsg then turns the items still unhandled into NotCompleted
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncLibrary.Framework;
using DesktopClientLib.Services;
using System.Collections;
using SyncLibrary;
using System.Globalization;

namespace DeviceSync.PimSync
{
    /// <summary>
    /// Summary:
    /// Add contact detail information and TryAgain list in event log
    /// </summary>
    public class ContactInformation
    {
        #region fields
        /// <summary>
        /// Raw contacts keyed by a KeyValuePair of entry id and a flag that is true for the left
        /// side; the pair compares by value, so an equal id and side find the same entry.
        /// </summary>
        private Hashtable contactTable = new Hashtable();
        /// <summary>
        /// Each evaluated PimSyncData mapped to whether GetContactInformation has been called for
        /// it.
        /// </summary>
        private Hashtable contactHandleState = new Hashtable();
        #endregion fields

        #region properties
        /// <summary>
        /// When false, evaluation caches nothing and AddFailedItemsMsg falls back to
        /// FakeErrorMessage.
        /// </summary>
        public bool IsEnable
        {
            get;
            set;
        }

        public Hashtable ContactTable
        {
            get
            {
                return contactTable;
            }
        }
        #endregion properties

        #region methods
        public void EvaluateContactInformation(IEnumerable<SyncLibrary.Framework.SyncCompareResultData<PimSyncData>> compareResults, ContactsSyncHandler handler)
        {
            // Both tables are cleared before the checks, so even a disabled call discards the
            // previous run's state.
            contactHandleState.Clear();
            contactTable.Clear();

            if (!IsEnable || handler == null || compareResults == null)
            {
                return;
            }

            foreach (var item in compareResults)
            {
                // On cancellation the remaining items are never recorded, so AddFailedItemsMsg
                // will not report them.
                if (SyncEngineHelper.Instance.IsCanceled)
                {
                    break;
                }

                //Get all handled contact items to evaluate which items can not be handled after sync complete.
                contactHandleState.Add(item.Data, false);
                // The item is recorded as unhandled even if its contact cannot be read below; it
                // is then reported without a name.
                ConvertContactInformation(item.Data, handler, item.ItemStatus);
            }
        }

        private void ConvertContactInformation(PimSyncData pimSyncData, ContactsSyncHandler handler, SyncItemStatus status)
        {
            if (pimSyncData == null || handler == null || handler.Connector == null)
            {
                return;
            }

            //Get operation type to get the correct entity id in symbian
            KeyValuePair<String, bool> entryFlag = new KeyValuePair<string, bool>();
            // Export reads the contact from the side the data flows from.
            SyncItemOperationType operationType = SyncItemOperationType.Export;
            // When the source side is deleted, these statuses read the contact from the opposite
            // side to Export/Create, so the cache holds the copy on the side selected by
            // GetContactFromCache.
            if ((status == SyncItemStatus.NewOnEitherOrBoth || status == SyncItemStatus.UpdatedOnEither || status == SyncItemStatus.DeletedOnEither)
                && (pimSyncData.IsLeftToRight ? pimSyncData.IsLeftDeleted : pimSyncData.IsRightDeleted))
            {
                // Example: IsLeftToRight with IsLeftDeleted and UpdatedOnEither gives Merge, so
                // the right contact is read and keyed (RightId, false), which GetContactFromCache
                // also selects for those flags.
                operationType = SyncItemOperationType.Merge;
            }

            PSRawContact rawContact = null;
            try
            {
                //Dependes on the data direction
                switch (operationType)
                {
                    case SyncItemOperationType.Export:
                    case SyncItemOperationType.Create:
                        // Left contacts come from the device through the handler and are keyed
                        // with true; right contacts come from the connector and are keyed with
                        // false. An empty id on the chosen side leaves rawContact null, so nothing
                        // is cached.
                        if (pimSyncData.IsLeftToRight && !string.IsNullOrEmpty(pimSyncData.LeftId))
                        {
                            rawContact = handler.GetContactFromDevice(pimSyncData.LeftId);
                            entryFlag = new KeyValuePair<String, bool>(pimSyncData.LeftId, true);
                        }
                        else if (!pimSyncData.IsLeftToRight && !string.IsNullOrEmpty(pimSyncData.RightId))
                        {
                            rawContact = handler.Connector.GetContact(pimSyncData.RightId);
                            entryFlag = new KeyValuePair<String, bool>(pimSyncData.RightId, false);
                        }
                        break;
                    case SyncItemOperationType.Merge:
                        if (pimSyncData.IsLeftToRight && !string.IsNullOrEmpty(pimSyncData.RightId))
                        {
                            rawContact = handler.Connector.GetContact(pimSyncData.RightId);
                            entryFlag = new KeyValuePair<String, bool>(pimSyncData.RightId, false);
                        }
                        else if (!pimSyncData.IsLeftToRight && !string.IsNullOrEmpty(pimSyncData.LeftId))
                        {
                            rawContact = handler.GetContactFromDevice(pimSyncData.LeftId);
                            entryFlag = new KeyValuePair<String, bool>(pimSyncData.LeftId, true);
                        }
                        break;
                }
            }
            catch (DesktopClientLib.ServiceHttpClient.ServiceClientException)
            {
                // A service error on either read skips caching, and the item stays marked
                // unhandled.
                return;
            }

            //Caches the rawcontact data for the later repair
            if (rawContact != null && !contactTable.ContainsKey(entryFlag))
            {
                // The first contact cached under a key is kept; a later item resolving to the same
                // id and side does not replace it.
                contactTable.Add(entryFlag, rawContact);
            }
        }

        public PSRawContact GetContactFromCache(String entryId, Boolean isLeftToRight, Boolean isLeftDeleted, Boolean isRightDeleted)
        {
            if (contactTable == null)
            {
                return null;
            }
            Boolean isLeft = false;
            //Export from left to right
            if ((isLeftToRight && !isLeftDeleted) || (!isLeftToRight && isRightDeleted))
            {
                // True for left-to-right data whose left side is not deleted, or right-to-left
                // data whose right side is deleted. For example, isLeftToRight false with
                // isRightDeleted true looks up (entryId, true), so the caller must pass the id of
                // that side.
                isLeft = true;
            }

            //Get from the hashtable
            KeyValuePair<String, bool> pair = new KeyValuePair<string, bool>(entryId, isLeft);
            if (contactTable.ContainsKey(pair))
            {
                return contactTable[pair] as PSRawContact;
            }
            return null;
        }

        public PSRawContact GetContactFromCache(PimSyncData pimSyncData)
        {
            if (contactTable == null || pimSyncData == null)
            {
                return null;
            }

            Boolean isLeft = false;
            String entryId = string.Empty;
            // Uses the same side choice as the other overload, but the id is taken from
            // pimSyncData itself, so LeftId always pairs with true and RightId with false.
            if ((pimSyncData.IsLeftToRight && !pimSyncData.IsLeftDeleted) || (!pimSyncData.IsLeftToRight && pimSyncData.IsRightDeleted))
            {
                isLeft = true;
                entryId = pimSyncData.LeftId;
            }
            else
            {
                entryId = pimSyncData.RightId;
            }
            KeyValuePair<String, bool> pair = new KeyValuePair<string, bool>(entryId, isLeft);
            if (contactTable.ContainsKey(pair))
            {
                return contactTable[pair] as PSRawContact;
            }
            return null;
        }

        public PSRawContact GetContactInformation(PimSyncData pimSyncData)
        {
            PSRawContact rawContact = null;
            //Indicates that the sync agent call this method again to retry
            if (contactHandleState != null && contactHandleState.ContainsKey(pimSyncData))
            {
                // Setting the flag to true keeps the item out of the NotCompleted messages built
                // by AddFailedItemsMsg. Items never evaluated return null and are not tracked, and
                // a null pimSyncData makes the Hashtable lookup throw ArgumentNullException.
                rawContact = GetContactFromCache(pimSyncData);
                contactHandleState[pimSyncData] = true;
            }
            return rawContact;
        }

        public void AddFailedItemsMsg(IList<SyncItemRunCompletedEventArgs> messages, Int32 failedCount)
        {
            if (messages == null)
            {
                return;
            }

            //Used to fake the failed count, avoid the sync state is success here.
            if (!IsEnable || contactHandleState == null)
            {
                // failedCount is used only on this path; the per-item report below ignores it.
                FakeErrorMessage(messages, failedCount);
                return;
            }

            //Add the not handled message to the eventlogdata
            string msg;
            PSRawContact rawContact;
            SyncItemRunCompletedEventArgs e;
            foreach (DictionaryEntry item in contactHandleState)
            {
                // Only items that GetContactInformation never marked are reported. The message
                // text is the cached contact's display name, or there is no text when no contact
                // was cached for the item.
                if (!(Boolean)item.Value)
                {
                    rawContact = GetContactFromCache(item.Key as PimSyncData);
                    if (rawContact != null)
                    {
                        msg = string.Format(CultureInfo.CurrentCulture, "{0}", rawContact.structuredName.sDisplayName);
                        e = new SyncItemRunCompletedEventArgs(SyncItemOperationResult.NotCompleted, msg);
                    }
                    else
                    {
                        e = new SyncItemRunCompletedEventArgs(SyncItemOperationResult.NotCompleted);
                    }
                    messages.Add(e);
                }
            }
        }

        public static void FakeErrorMessage(IList<SyncItemRunCompletedEventArgs> messages, Int32 failedCount)
        {
            if (messages == null)
            {
                return;
            }

            for (int i = 0; i <= failedCount; i++)
            {
                // Each entry is a NotCompleted result that carries no message text.
                SyncItemRunCompletedEventArgs e = new SyncItemRunCompletedEventArgs(SyncItemOperationResult.NotCompleted);
                messages.Add(e);
            }
        }
        #endregion
    }
}
