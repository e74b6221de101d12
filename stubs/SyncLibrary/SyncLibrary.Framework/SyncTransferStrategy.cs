// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the base of the transfer
// strategies, which send each item to the transfer provider that carries it across.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Decides which provider carries an item across. "OnSource" names an item that changed on the
    /// source, "OnTarget" one that changed on the target, "OnBoth" one that changed on both. Each
    /// method does nothing unless a strategy overrides it.
    /// </summary>
    public abstract class SyncTransferStrategy
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncTransferStrategy"/> class.
        /// </summary>
        /// <param name="sourceProvider">The transfer provider of the source.</param>
        /// <param name="targetProvider">The transfer provider of the target.</param>
        protected SyncTransferStrategy(ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
        {
            SourceTransferProvider = sourceProvider;
            TargetTransferProvider = targetProvider;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the transfer provider of the source.
        /// </summary>
        public ISyncTransferProvider SourceTransferProvider { get; private set; }

        /// <summary>
        /// Gets the transfer provider of the target.
        /// </summary>
        public ISyncTransferProvider TargetTransferProvider { get; private set; }

        /// <summary>
        /// Gets or sets whether the providers of this strategy work on whole collections.
        /// </summary>
        public bool IsCollection { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Handles an item that is new on the source.
        /// </summary>
        public virtual void TransferNewItemOnSource<T>(T data)
        {
        }

        /// <summary>
        /// Handles an item that is new on the target.
        /// </summary>
        public virtual void TransferNewItemOnTarget<T>(T data)
        {
        }

        /// <summary>
        /// Handles an item that is new on both sides.
        /// </summary>
        public virtual void TransferNewItemOnBoth<T>(T data)
        {
        }

        /// <summary>
        /// Handles an item that was updated on the source.
        /// </summary>
        public virtual void TransferUpdateItemOnSource<T>(T data)
        {
        }

        /// <summary>
        /// Handles an item that was updated on the target.
        /// </summary>
        public virtual void TransferUpdateItemOnTarget<T>(T data)
        {
        }

        /// <summary>
        /// Handles an item that was updated on both sides.
        /// </summary>
        public virtual void TransferUpdateItemOnBoth<T>(T data)
        {
        }

        /// <summary>
        /// Handles an item that was deleted on the source.
        /// </summary>
        public virtual void TransferDeleteItemOnSource<T>(T data)
        {
        }

        /// <summary>
        /// Handles an item that was deleted on the target.
        /// </summary>
        public virtual void TransferDeleteItemOnTarget<T>(T data)
        {
        }

        /// <summary>
        /// Handles an item that was deleted on both sides.
        /// </summary>
        public virtual void TransferDeleteItemOnBoth<T>(T data)
        {
        }

        /// <summary>
        /// Cleans up both transfer providers.
        /// </summary>
        public virtual void PerformCleanup()
        {
            SourceTransferProvider.PerformCleanup();
            TargetTransferProvider.PerformCleanup();
        }

        #endregion Methods
    }
}
