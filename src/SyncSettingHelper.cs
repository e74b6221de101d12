/*
 * Maps a stored reminder key to a SyncReminder value. Matching is exact and case-sensitive, and
 * null or empty gives None. Any other unknown text falls back to OverwriteTarget, so
 * "overwritesource" gives OverwriteTarget.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    public static class SyncSettingHelper
    {

        public static SyncReminder GetSyncReminderByKey(string key)
        {
            if (key == "OverwriteSource")
            {
                return SyncReminder.OverwriteSource;
            }
            else if (key == "OverwriteTarget")
            {
                return SyncReminder.OverwriteTarget;
            }
            else if (key == "KeepTheNewerOne")
            {
                return SyncReminder.KeepTheNewerOne;
            }
            else if (string.IsNullOrEmpty(key))
            {
                return SyncReminder.None;
            }
            else
            {
                return SyncReminder.OverwriteTarget;
            }

        }
    }
}
