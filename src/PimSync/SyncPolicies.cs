/*
 * Bit flags combined into the policy mask for the PIM compare. Example: the two-way fast base mask
 * is 0x0001 | 0x0002 | 0x0010 = 0x0013.
 */
using System;

namespace DeviceSync.PimSync
{
    [Flags]
    public enum SyncPolicies
    {
        None = 0x0000,
        R2LSync = 0x0001,
        L2RSync = 0x0002,
        R2LSyncFirst = 0x0004,
        ExcessivelySync = 0x0008,
        AggressivelySync = 0x0010,
        IgnoreConflicts = 0x0020,
        Refresh = 0x0040,
        MergeEntities = 0x0080,
        LeftPrecedence = 0x0200,
        RightPrecedence = 0x0400,
        LastModifiedPrecedence = 0x0800
    }
}
