/*
 * Maps each framework factory type to its local subclass, creating a new instance on every
 * request; the match is on the exact type, so subclasses and any other type get null.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Supplies the media and PIM factories for the framework; any other type yields null.
    /// </summary>
    public class OlympSyncServiceLocator : ServiceLocator
    {
        #region method

        public override object GetClientService(System.Type serviceType)
        {
            if (serviceType == typeof(SyncExecutorFactory))
            {
                return new OlympSyncExecutorFactory();
            }

            if (serviceType == typeof(SyncTransferProviderFactory))
            {
                return new OlympSyncTransferProviderFactory();
            }

            if (serviceType == typeof(SyncDataProviderFactory))
            {
                return new OlympSyncDataProviderFactory();
            }

            if (serviceType == typeof(SyncCompareStrategyFactory))
            {
                return new OlympSyncCompareStrategyFactory();
            }

            if (serviceType == typeof(SyncTransferStrategyFactory))
            {
                return new OlympSyncTransferStrategyFactory();
            }

            // Null is how an unsupported service type is signalled, so callers have to handle it.
            return null;
        }

        #endregion method
    }
}
