// Stand-in for the sync engine of the desktop program's sync library (not in this repo): makes the executor for one
// engine data; the host overrides it.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Makes the executor of an engine data. By default it is a plain executor over any items,
    /// which uses whatever the other factories give.
    /// </summary>
    public class SyncExecutorFactory
    {
        /// <summary>
        /// Makes the executor of the given engine data.
        /// </summary>
        public virtual SyncExecutor CreateInstance(SyncEngineData engineData)
        {
            return new SyncExecutor<object>(engineData);
        }
    }
}
