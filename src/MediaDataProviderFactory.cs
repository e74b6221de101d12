/*
 * Supplies the media sync providers: the PC-side provider as source and the device-side provider
 * as target. The direction is only handed to the base factory, and each call builds a fresh
 * provider.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    public sealed class MediaDataProviderFactory : SyncDataProviderAbstractFactory
    {
        #region Constructors and Destructors

        public MediaDataProviderFactory(SyncDirection direction)
            : base(direction)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create the source provider
        /// </summary>
        public override ISyncDataProvider CreateSourceProvider()
        {
            return new MediaPCDataProvider();
        }


        /// <summary>
        /// Create the target provider
        /// </summary>
        public override ISyncDataProvider CreateTargetProvider()
        {
            return new MediaDeviceDataProvider();
        }

        #endregion
    }
}
