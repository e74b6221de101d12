// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the executor over items of
// one type: providers and strategies come from the factories of the service locator.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncLibrary.Framework
{
    /// <summary>
    /// Syncs one engine data whose items are of type T.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class SyncExecutor<T> : SyncExecutor where T : class
    {
        #region Fields

        private ISyncTransferProvider sourceTransferProvider;

        private ISyncTransferProvider targetTransferProvider;

        private SyncTransferStrategy transferStrategy;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncExecutor{T}"/> class.
        /// </summary>
        public SyncExecutor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncExecutor{T}"/> class.
        /// </summary>
        /// <param name="data">The engine data to sync.</param>
        public SyncExecutor(SyncEngineData data)
            : base(data)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the comparer of items that the compare strategy is given.
        /// </summary>
        public IEqualityComparer<T> Comparer { get; set; }

        /// <summary>
        /// Gets or sets the compare strategy.
        /// </summary>
        public ISyncCompareStrategy CompareStrategy { get; protected set; }

        /// <summary>
        /// Gets or sets the items to sync that the compare found; null counts as none.
        /// </summary>
        public IEnumerable<SyncCompareResultData<T>> CompareResultData { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clears the strategy and the result of an earlier run.
        /// </summary>
        public override void InitializeBeforeCreateProviders()
        {
            CompareStrategy = null;
            CompareResultData = null;
            transferStrategy = null;
        }

        /// <summary>
        /// Creates the providers through the factories of the service locator. Data providers that
        /// the engine data already has are kept.
        /// </summary>
        public override void CreateOrAttachProviders()
        {
            SyncDataProviderAbstractFactory dataProviderFactory = SyncEngineHelper.Instance
                .GetService<SyncDataProviderFactory>()
                .CreateProvider(EngineData.SyncDataType, EngineData.SyncDirection);
            EngineData.SourceDataProvider = EngineData.SourceDataProvider ?? dataProviderFactory.CreateSourceProvider();
            EngineData.TargetDataProvider = EngineData.TargetDataProvider ?? dataProviderFactory.CreateTargetProvider();

            SyncTransferProviderAbstractFactory transferProviderFactory = SyncEngineHelper.Instance
                .GetService<SyncTransferProviderFactory>()
                .CreateProvider(EngineData.SyncDataType, EngineData.SyncDirection);
            sourceTransferProvider = transferProviderFactory.CreateSourceProvider();
            targetTransferProvider = transferProviderFactory.CreateTargetProvider();
        }

        /// <summary>
        /// Gives the engine data to the four providers.
        /// </summary>
        public override void InitializeAfterCreateProviders()
        {
            EngineData.SourceDataProvider.PerformInit(EngineData);
            EngineData.TargetDataProvider.PerformInit(EngineData);
            sourceTransferProvider.PerformInit(EngineData);
            targetTransferProvider.PerformInit(EngineData);
        }

        /// <summary>
        /// Gets the compare strategy for the mode and the kind of data of the engine data.
        /// </summary>
        public override void GetSyncCompareStrategy()
        {
            CompareStrategy = SyncEngineHelper.Instance
                .GetService<SyncCompareStrategyFactory>()
                .CreateInstance(EngineData.SyncMode, EngineData.SyncDataType);
        }

        /// <summary>
        /// Compares the items of the two data providers.
        /// </summary>
        public override void PerformCompare()
        {
            CompareResultData = CompareStrategy.Compare(EngineData.SourceDataProvider, EngineData.TargetDataProvider, Comparer)?.ToList();
        }

        /// <summary>
        /// Raises SyncItemTotalCountChanged with the number of items to sync.
        /// </summary>
        public override void ReportCompareResult()
        {
            EngineData.ReportSyncItemTotalCountChanged(new SyncItemsTotalCountChangedEventArgs(GetResults().Count()));
        }

        /// <summary>
        /// Gets the transfer strategy and sends it each item by its status. SyncItemWorking is
        /// raised first; an item that a handler cancels is reported as cancelled and not sent. A
        /// cancelled run stops before the next item.
        /// </summary>
        public override void Transfer()
        {
            transferStrategy = SyncEngineHelper.Instance
                .GetService<SyncTransferStrategyFactory>()
                .CreateInstance(EngineData.SyncDataType, EngineData.SyncMode, sourceTransferProvider, targetTransferProvider);

            foreach (SyncCompareResultData<T> item in GetResults())
            {
                if (SyncEngineHelper.Instance.IsCanceled)
                {
                    return;
                }

                SyncItemWorkingEventArgs working = new SyncItemWorkingEventArgs(item.Data, item.ItemStatus);
                EngineData.ReportSyncItemWorking(working);
                if (working.IsCancel)
                {
                    EngineData.ReportSyncItemRunCompleted(new SyncItemRunCompletedEventArgs(SyncItemOperationResult.Cancelled));
                    continue;
                }

                TransferItem(item);
            }
        }

        /// <summary>
        /// Cleans up the transfer providers through the transfer strategy, then the data providers,
        /// and disposes the compare strategy when it is disposable.
        /// </summary>
        public override void DisposeService()
        {
            transferStrategy.PerformCleanup();
            EngineData.SourceDataProvider.PerformCleanup();
            EngineData.TargetDataProvider.PerformCleanup();

            IDisposable disposable = CompareStrategy as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Gets the compare result, or none when it is null.
        /// </summary>
        private IEnumerable<SyncCompareResultData<T>> GetResults()
        {
            return CompareResultData ?? Enumerable.Empty<SyncCompareResultData<T>>();
        }

        /// <summary>
        /// Sends one item to the transfer strategy method for its status. Statuses that name a
        /// change on the source (or an action on the target) go to the "OnSource" methods, the
        /// reverse to the "OnTarget" ones; Normal and the other statuses send nothing.
        /// </summary>
        private void TransferItem(SyncCompareResultData<T> item)
        {
            switch (item.ItemStatus)
            {
                case SyncItemStatus.New:
                case SyncItemStatus.Create:
                    transferStrategy.TransferNewItemOnSource(item.Data);
                    break;
                case SyncItemStatus.NewOnEitherOrBoth:
                    transferStrategy.TransferNewItemOnBoth(item.Data);
                    break;
                case SyncItemStatus.NewFKFile:
                case SyncItemStatus.UpdateTarget:
                case SyncItemStatus.OverwriteTarget:
                    transferStrategy.TransferUpdateItemOnSource(item.Data);
                    break;
                case SyncItemStatus.ModifiedFile:
                case SyncItemStatus.UpdateSource:
                case SyncItemStatus.OverwriteSource:
                    transferStrategy.TransferUpdateItemOnTarget(item.Data);
                    break;
                case SyncItemStatus.UpdatedOnEither:
                    transferStrategy.TransferUpdateItemOnBoth(item.Data);
                    break;
                case SyncItemStatus.Deleted:
                    transferStrategy.TransferDeleteItemOnSource(item.Data);
                    break;
                case SyncItemStatus.DeletedOnTarget:
                    transferStrategy.TransferDeleteItemOnTarget(item.Data);
                    break;
                case SyncItemStatus.DeletedOnEither:
                    transferStrategy.TransferDeleteItemOnBoth(item.Data);
                    break;
            }
        }

        #endregion Methods
    }
}
