/*
 * Declares a parameterless callback type with no return value, named for a processed Outlook item.
 */
using System.Diagnostics.CodeAnalysis;

namespace DeviceSync.PimSync
{
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "3#")]
    public delegate void OutlookItemProcessed();
}
