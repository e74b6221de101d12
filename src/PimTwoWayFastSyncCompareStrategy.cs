/*
 * Compares contacts for a fast two-way PIM sync. It opens a connector for the engine's account and
 * builds the service client. It then creates the contacts sync handler, stores it in the engine
 * data for the transfer step, and asks PimSyncHelper for results under a policy mask built from
 * the reminder setting. A missing connector, a missing client or a cancel returns an empty result.
 * The connector stays open until Dispose, because the stored handler keeps using it.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using SyncLibrary.Framework;
using SyncLibrary;
using DesktopClientLib.ServiceHttpClient;
using DeviceSync.PimSync;
using NAddrBookAccessLib;

namespace DeviceSync
{
    public class PimTwoWayFastSyncCompareStrategy : IDisposable, IOlympSyncCompareStrategy
    {
        /// <summary>
        /// Must be set before Compare; PimSyncExecutor assigns it just before each compare.
        /// </summary>
        public OlympSyncEngineData EngineData { get; set; }

        private ServiceClient pimServiceClient;
        /// <summary>
        /// Kept after Compare so the handler stored in the engine data can still use it. Dispose
        /// releases it.
        /// </summary>
        private IConnector connector;

        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, 
            ISyncDataProvider targetProvider, IEqualityComparer<T> comparer) where T : class
        {
            IEnumerable<SyncCompareResultData<T>> syncCompareResultData = new List<SyncCompareResultData<T>>();

            // Filled after the compare so the device transfer provider can name contacts whose
            // transfer failed.
            ContactInformation contactInformation = new ContactInformation();
            contactInformation.IsEnable = true;
            //create the connector.
            connector = PimSyncHelper.ContactConnector(this.EngineData.PimAccountName);
            if (connector == null)
            {
                // The list is built for PimSyncData and cast with as, so for any other T this
                // returns null rather than an empty list.
                return new List<SyncCompareResultData<PimSyncData>>() as IEnumerable<SyncCompareResultData<T>>;
            }

            // create the pim service client
            pimServiceClient = PimSyncHelper.BuildPimServiceClient(EngineData);
            if (pimServiceClient == null)
            {
                return new List<SyncCompareResultData<PimSyncData>>() as IEnumerable<SyncCompareResultData<T>>;
            }

            // A cancel this early returns before PreparePimSync, so there is nothing to undo.
            if (SyncEngineHelper.Instance.IsCanceled)
            {
                return syncCompareResultData;
            }

            // Prepare must run before the handle is created and the compare is done. ClearPimSync
            // undoes it however the method leaves.
            PimSyncHelper.PreparePimSync();

            try
            {
                EngineData.PimHandler = PimSyncHelper.CreatePimSyncHandle(connector, pimServiceClient, contactInformation);

                //"TwoWay Fast sync Pim policys"
                UInt64 policies = (UInt64)SyncPolicies.R2LSync | (UInt64)SyncPolicies.L2RSync | (UInt64)SyncPolicies.AggressivelySync;

                // Example: base 0x0013 plus LastModifiedPrecedence gives 0x0813 for Always, 0x0213
                // for Outlook, and 0x0417 for Device with R2LSyncFirst. Any other value throws,
                // and the finally still clears the helper.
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

                // Cast with as, so a T other than PimSyncData gives null results.
                syncCompareResultData = PimSyncHelper.ComparePimSyncData(policies) as IEnumerable<SyncCompareResultData<T>>;

                // Uses the results and the handler to fill contactInformation, which the device
                // transfer provider later reads through the handler.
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
        /// Only the connector is released, and the field is set to null so a second Dispose does
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                //clean up the phone connection.
                if (connector != null)
                {
                    connector.Dispose();
                    connector = null;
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
