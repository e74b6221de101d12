/*
 * Holds Gmail sync direction and priority options, each a separate bit, so they can be combined
 * with OR.
 */
using System;

namespace DeviceSync
{
    [Flags]
    public enum GmailSyncModes
    {
        OutlookToGmailOnly = 0x0001,
        GmailToOutlookOnly = 0x0002,
        OutlookFirst = 0x0004,
        GmailFirst = 0x0008,
        MergePrompt = 0x0010,
        Overwrite = 0x0020
    }
}
