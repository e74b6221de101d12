/*
 * Receives progress events for a PIM sync: begin and end of the whole run, plus start, messages,
 * status and finish for each connector, with item counts.
 */
namespace DeviceSync.PimSync
{
    public interface ISyncProgressListener
    {
        void OnSyncBegin();
        void OnSyncStarted(IConnector connector);
        void OnProgressChanged(int progressValue, int countOfSyncedItems);
        void OnMessage(IConnector connector, string message);
        void OnStatusChanged(IConnector connector, string statusMessage);
        void OnSyncFinished(IConnector connector, bool isSuccessful, int countOfSyncedItems);
        void OnSyncEnd(int totalCountOfSyncedItems);
    }
}
