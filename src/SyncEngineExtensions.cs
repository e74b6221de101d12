/*
 * Runs a sync in two phases: every engine data set is first compared through its executor, and
 * only after all comparisons finish are the executors' transfers run, one by one. GetSyncData and
 * TransferData wrap the executor steps each phase needs, and ExecutorWithGetItemsFirst drives both
 * phases and stops without an exception on cancellation.
 */
using System;

namespace DeviceSync
{
    public static class SyncEngineExtensions
    {
        /// <summary>
        /// Select Compare Result
        /// </summary>
        public static void GetSyncData(this SyncLibrary.Framework.SyncExecutor executor)
        {
            if (executor == null)
            {
                throw new ArgumentNullException("executor");
            }

            executor.InitializeBeforeCreateProviders();

            executor.CreateOrAttachProviders();

            executor.InitializeAfterCreateProviders();

            executor.GetSyncCompareStrategy();

            executor.PerformCompare();

            executor.ReportCompareResult();
        }

        public static void TransferData(this SyncLibrary.Framework.SyncExecutor executor)
        {
            if (executor == null)
            {
                throw new ArgumentNullException("executor");
            }

            // The service is disposed even when the transfer throws.
            try
            {
                executor.Transfer();
            }
            finally
            {
                executor.DisposeService();
            }
        }

        public static void ExecutorWithGetItemsFirst(this SyncLibrary.SyncEngine syncEngine)
        {
            if (syncEngine == null)
            {
                throw new ArgumentNullException("syncEngine");
            }

            // An invalid configuration is reported through the shared Error text and nothing runs;
            // no exception is raised.
            if (!SyncLibrary.SyncEngine.IsValid(syncEngine.SyncEngineDataList))
            {
                SyncLibrary.Framework.SyncEngineHelper.Instance.Error = "Configuration Error, please check.";
                return;
            }

            var factory = SyncLibrary.Framework.SyncEngineHelper.Instance.GetService<SyncLibrary.Framework.SyncExecutorFactory>();

            var list = new System.Collections.Generic.List<SyncLibrary.Framework.SyncExecutor>();
            // Executors are kept so the transfer loop reuses the same instances that compared; a
            // compare failure on any set stops the run before anything is transferred.
            foreach (var syncEngineData in syncEngine.SyncEngineDataList)
            {
                if (SyncLibrary.Framework.SyncEngineHelper.Instance.IsCanceled)
                {
                    // Cancellation here returns without transferring anything, even for sets
                    // already compared.
                    return;
                }

                try
                {
                    var exec = factory.CreateInstance(syncEngineData);

                    list.Add(exec);

                    exec.GetSyncData();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.Message);

                    // throw; rethrows after logging and keeps the original stack trace.
                    throw;
                }
            }

            foreach (var executor in list)
            {
                if (SyncLibrary.Framework.SyncEngineHelper.Instance.IsCanceled)
                {
                    // Cancellation between transfers leaves the remaining executors untransferred.
                    return;
                }

                try
                {
                    // The facade is pointed at this executor's engine data before its transfer
                    // starts.
                    SyncFacade.Instance.EngineData = executor.EngineData;

                    if (executor.EngineData.SyncDataType == SyncLibrary.Framework.SyncDataType.Contact)
                    {
                        // The contact-syncing flag is raised only for contact data and lasts only
                        // for this transfer.
                        SyncLibrary.Framework.SyncEngineHelper.Instance.IsContactSyncing = true;
                    }

                    executor.TransferData();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.Message);

                    throw;
                }
                finally
                {
                    // The contact-syncing flag is cleared even when the transfer throws.
                    if (executor.EngineData.SyncDataType == SyncLibrary.Framework.SyncDataType.Contact)
                    {
                        SyncLibrary.Framework.SyncEngineHelper.Instance.IsContactSyncing = false;
                    }
                }
            }
        }
    }
}
