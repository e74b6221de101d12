using System.Diagnostics.CodeAnalysis;

namespace DeviceSync
{
    /// <summary>
    /// Defines the type of the external playlist (importand for transfer)
    /// </summary>
    public enum ExternalPlaylistTypeForTransfer
    {
        /// <summary>
        /// iTunes playlist type
        /// </summary>
        ITune = 0,

        /// <summary>
        /// WindowsMediaPlayer playlist type
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "WMP")]
        WMP = 1,

        /// <summary>
        /// iTunes playlist type, under the name that the callers use
        /// </summary>
        ITunes = ITune,

        /// <summary>
        /// WindowsMediaPlayer playlist type, under the name that the callers use
        /// </summary>
        WindowsMediaPlayer = WMP
    }

}
