// Stand-in for the desktop program's media library contracts (not in this repo): what changed when a media
// item's source was updated.

namespace Nero.Framework.SmmContracts
{
    /// <summary>
    /// What changed in the source of a media item.
    /// </summary>
    public enum SourceUpdatedOptions
    {
    }
}
