// Stand-in for the desktop program's basic media types (not in this repo). The files import this namespace but use
// nothing from it; this type only makes the namespace exist.

namespace Nero.SmmMediaBasic
{
    /// <summary>
    /// Names the namespace of the basic media types.
    /// </summary>
    internal static class MediaBasicInfo
    {
    }
}
