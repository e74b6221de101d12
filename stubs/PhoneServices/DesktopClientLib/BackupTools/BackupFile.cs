// Stand-in for the client library of the service that runs on the phone (not in this repo): the reader of backup
// files. A backup file (.bin) of the stand-in phone is XML:
// <backup deviceId="…" title="…" timestamp="…"><handler name="…"><file name="…">base64</file>…</handler>…</backup>.
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace DesktopClientLib.BackupTools
{
    /// <summary>
    /// Reads backup files.
    /// </summary>
    public static class BackupFile
    {
        /// <summary>
        /// Reads the header of a backup file on this computer.
        /// </summary>
        /// <param name="filePath">The backup file.</param>
        /// <returns>The header, or null when the file is missing or is no backup.</returns>
        public static BackupInfo getBackupInfo(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            XElement backup;
            try
            {
                backup = XElement.Load(filePath);
            }
            catch (XmlException)
            {
                return null;
            }

            if (backup.Name != "backup" || backup.Attribute("deviceId") == null || backup.Attribute("timestamp") == null)
            {
                return null;
            }

            return new BackupInfo
            {
                deviceId = (string)backup.Attribute("deviceId"),
                title = (string)backup.Attribute("title"),
                timestamp = (long)backup.Attribute("timestamp"),
                handlers = backup.Elements("handler").Select(h => (string)h.Attribute("name")).ToArray()
            };
        }
    }

    /// <summary>
    /// The header of a backup file.
    /// </summary>
    public class BackupInfo
    {
        #region Properties

        /// <summary>
        /// Gets or sets the id of the phone that made the backup.
        /// </summary>
        public string deviceId { get; set; }

        /// <summary>
        /// Gets or sets the title given at backup.
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// Gets or sets the time of the backup in milliseconds since 1970-01-01 (UTC).
        /// </summary>
        public long timestamp { get; set; }

        /// <summary>
        /// Gets or sets the names of the handlers whose data the file holds.
        /// </summary>
        public string[] handlers { get; set; }

        #endregion
    }
}
