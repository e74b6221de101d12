/*
 * Adds a readable and writable OlympSyncEngineData property to ISyncCompareStrategy.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    public interface IOlympSyncCompareStrategy : ISyncCompareStrategy
    {
        OlympSyncEngineData EngineData { get; set; }
    }
}
