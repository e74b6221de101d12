using System.Collections.Generic;
using System.Linq;

namespace DeviceSync
{
    /// <summary>
    /// Queries of the factory on the PC media library.
    /// </summary>
    public partial class SyncFacadeMediaHelperFactory
    {
        #region Queries

        /// <summary>
        /// Gives the keys of the files in the album or playlist with the given key, in list order. Albums are
        /// playlists of the library, so both kinds of key are looked up in PlaylistFile.
        /// </summary>
        private static IEnumerable<long> FileKeyQuery(Nero.Framework.MediaLibrary.MediaLibrary mediaLibrary, long fkPlaylist)
        {
            return mediaLibrary.Entities.PlaylistFile
                               .Where(item => item.FKPlaylist == fkPlaylist)
                               .Select(item => item.FKFile)
                               .ToList();
        }

        #endregion
    }
}
