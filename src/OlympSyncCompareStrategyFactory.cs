using System.Diagnostics;
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Media data gets a media compare strategy when one exists for the mode, PIM data a PIM one;
    /// every other case uses the default.
    /// </summary>
    public class OlympSyncCompareStrategyFactory : SyncCompareStrategyFactory
    {
        #region Methods

        public override ISyncCompareStrategy CreateInstance(SyncMode mode, SyncDataType dataType)
        {
            switch (dataType)
            {
                case SyncDataType.Media:
                    {
                        ISyncCompareStrategy strategy = MediaSyncCompareStrategyFactory.CreateInstance(mode);

                        if (strategy != null)
                        {
                            return strategy;
                        }
                    }

                    break;
                case SyncDataType.Pim:
                    return PimSyncCompareStrategyFactory.CreateInstance(mode);
            }

            // Logged for every other type as well as for media modes with no strategy.
            Trace.TraceInformation(
                "Create Compare Strategy for {0} failed, SyncMode:{1}, Default Compare Strategy applied.",
                dataType,
                mode);

            return base.CreateInstance(mode, dataType);
        }

        #endregion Methods
    }
}
