/*
 * Contract for the handler that runs sync between a left and a right contact store: start and end
 * signals, writes in either direction, conflicts and new entries.
 */
namespace DeviceSync.PimSync
{
    public interface INSSyncHandler
    {
        bool SyncStarted();
        bool SyncEnded(bool canceled);
        /// <summary>
        /// With isDeleting set this removes the right entry. PimDeviceTransferProvider passes empty
        /// left ids in that case.
        /// </summary>
        bool UpdateRight(string leftEntryId, string rightEntryId, string versionLeftId, string versionRightId, bool isDeleting);
        bool UpdateLeft(string rightEntryId, string leftEntryId, string versionRightId, string versionLeftId, bool isDeleting);
        bool ConflictDetected(string leftEntryId, long leftLastModifiedTime, string rightEntryId, long rightLastModifiedTime, string versionLeftId, string versionRightId, bool isL2RSync);
        bool NewEntityFound(string entryId, bool isLeft);
    }
}
