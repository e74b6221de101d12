/*
 * Chooses the transfer strategy for a data type and mode. Media asks the media factory first, PIM
 * always takes what the PIM factory gives, and everything else goes to the framework default.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Uses the media transfer strategy where one exists for the mode, the PIM one for PIM data,
    /// otherwise the framework default.
    /// </summary>
    public class OlympSyncTransferStrategyFactory : SyncTransferStrategyFactory
    {
        #region Methods

        public override SyncTransferStrategy CreateInstance(SyncDataType dataType,
                                                            SyncMode syncMode,
                                                            ISyncTransferProvider sourceProvider,
                                                            ISyncTransferProvider targetProvider)
        {
            // A null from the media factory falls through: the PIM test fails, so the framework
            // default is used; e.g. a media mode with no media strategy ends at
            // base.CreateInstance.
            if (dataType == SyncDataType.Media)
            {
                SyncTransferStrategy strategy = MediaSyncTransferStrategyFactory.CreateInstance(syncMode,
                                                                                                sourceProvider,
                                                                                                targetProvider);
                if (strategy != null)
                {
                    return strategy;
                }
            }

            if (dataType == SyncDataType.Pim)
            {
                // PIM has no fallback: whatever the PIM factory returns, null included, is passed
                // back unchanged.
                return PimSyncTransferStrategyFactory.CreateInstance(syncMode, sourceProvider, targetProvider);
            }

            return base.CreateInstance(dataType, syncMode, sourceProvider, targetProvider);
        }

        #endregion Methods
    }
}
