/*
 * Lists the merge choices for Gmail sync, with implicit values 0, 1 and 2, so Overwrite is the
 * zero value.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSync
{
    [Flags]
    [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
    public enum GmailSyncMergeModes
    {
        Overwrite,
        Skip,
        Merge
    }
}
