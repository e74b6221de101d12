/*
 * Supplies the data providers for external playlist sync. The source side is a provider whose init
 * and cleanup do nothing and whose GetData yields no items. The target side is a
 * NullSyncDataProvider. The items that are actually synced come from the engine data that
 * ExternalPlaylistSyncCompareStrategy reads, not from these providers.
 */
using System.Collections.Generic;
using Ellemex.MediaLibrary;
using SyncLibrary.Framework;
using SyncLibrary;

namespace DeviceSync
{
    public class ExternalPlaylistPCDataProvider : ISyncDataProvider
    {
        public void PerformInit(SyncEngineData engineData)
        {
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public IEnumerable<T> GetData<T>()
        {
            IList<IPlaylistItem> items = new List<IPlaylistItem>();
            // The list is empty, so the cast gives an empty sequence when T is IPlaylistItem,
            // through covariance an interface it inherits, or object; for any other T it gives
            // null.
            return items as IEnumerable<T>;
        }

        public void PerformCleanup()
        {
        }
    }

    public sealed class ExternalPlaylistDataProviderFactory : SyncDataProviderAbstractFactory
    {
        public ExternalPlaylistDataProviderFactory(SyncDirection direction)
            : base(direction)
        {
        }

        public override ISyncDataProvider CreateSourceProvider()
        {
            return new ExternalPlaylistPCDataProvider();
        }

        public override ISyncDataProvider CreateTargetProvider()
        {
            return new NullSyncDataProvider();
        }
    }
}
