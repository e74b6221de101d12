/*
 * Compares contacts for a slow two-way PIM sync. It follows the same steps as the fast strategy,
 * but adds Refresh to the policy mask. Before comparing, it also sets the engine's reminder to
 * Outlook, so the later transfer step settles version mismatches under Outlook precedence whatever
 * the user chose. Missing parts or a cancel return an empty result. The connector stays open until
 * Dispose.
 */
using System;
using System.Collections.Generic;
using SyncLibrary.Framework;
using SyncLibrary;
using DeviceSync.PimSync;
using DesktopClientLib.ServiceHttpClient;

namespace DeviceSync
{
    public class PimTwoWaySlowSyncCompareStrategy : IDisposable, IOlympSyncCompareStrategy
    {
        /// <summary>
        /// Must be set before Compare, and its SyncReminder is overwritten during Compare.
        /// </summary>
        public OlympSyncEngineData EngineData { get; set; }

        private ServiceClient pimServiceClient;
        /// <summary>
        /// Kept after Compare for the handler stored in the engine data. Dispose releases it.
        /// </summary>
        private IConnector connector;

        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, 
            ISyncDataProvider targetProvider, IEqualityComparer<T> comparer) where T : class
        {
            IEnumerable<SyncCompareResultData<T>> syncCompareResultData = new List<SyncCompareResultData<T>>();

            ContactInformation contactInformation = new ContactInformation();
            contactInformation.IsEnable = true;

            // create connector.
            connector = PimSyncHelper.ContactConnector(this.EngineData.PimAccountName);
            if (connector == null)
            {
                // For any T other than PimSyncData, the as cast makes this return null.
                return new List<SyncCompareResultData<PimSyncData>>() as IEnumerable<SyncCompareResultData<T>>;
            }

            // create the pim service client
            pimServiceClient = PimSyncHelper.BuildPimServiceClient(EngineData);
            if(pimServiceClient == null)
            {
                return new List<SyncCompareResultData<PimSyncData>>() as IEnumerable<SyncCompareResultData<T>>;
            }

            // Returning here skips PreparePimSync, so no cleanup is needed.
            if(SyncEngineHelper.Instance.IsCanceled)
            {
                return syncCompareResultData;
            }

            // Prepare must run before the handle is created and the compare is done. ClearPimSync
            // undoes it however the method leaves.
            PimSyncHelper.PreparePimSync();

            try
            {
                EngineData.PimHandler = PimSyncHelper.CreatePimSyncHandle(connector, pimServiceClient, contactInformation);

                //"TwoWay Slow sync Pim policys"
                UInt64 policies = (UInt64)SyncPolicies.L2RSync | (UInt64)SyncPolicies.R2LSync | (UInt64)SyncPolicies.AggressivelySync | (UInt64)SyncPolicies.Refresh;

                // Example: the base mask is 0x0001 | 0x0002 | 0x0010 | 0x0040 = 0x0053. That gives
                // 0x0853 for Always, 0x0253 for Outlook and 0x0457 for Device. Any other value
                // throws.
                switch (EngineData.SyncReminder)
                {
                    case SyncReminder.Always:
                        policies |= (UInt64)SyncPolicies.LastModifiedPrecedence;
                        break;
                    case SyncReminder.Outlook:
                        policies |= (UInt64)SyncPolicies.LeftPrecedence;
                        break;
                    case SyncReminder.Device:
                        policies |= (UInt64)SyncPolicies.RightPrecedence;
                        policies |= (UInt64)SyncPolicies.R2LSyncFirst;
                        break;
                    default:
                        throw new NotSupportedException("sync setting");
                }

                // A cancel here still leaves the new handler stored in the engine data.
                if (SyncEngineHelper.Instance.IsCanceled)
                {
                    return syncCompareResultData;
                }

                // Refresh
                // Reset the refresh reminder.
                EngineData.SyncReminder = SyncReminder.Outlook;
                // The reminder was already folded into the policies above. Overwriting it only
                // changes PimDeviceTransferProvider's later checks: left-to-right writes proceed
                // on a mismatch, and right-to-left ones become conflicts.
                syncCompareResultData = PimSyncHelper.ComparePimSyncData(policies) as IEnumerable<SyncCompareResultData<T>>;

                contactInformation.EvaluateContactInformation(syncCompareResultData as IEnumerable<SyncCompareResultData<PimSyncData>>, 
                    this.EngineData.PimHandler as ContactsSyncHandler);
            }
            finally
            {
                PimSyncHelper.ClearPimSync();
            }

            return syncCompareResultData;
        }

        /// <summary>
        /// Releases only the connector; the service client is just dropped along with the object.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                //clean up the phone connection.
                if (connector != null)
                {
                    connector.Dispose();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
