using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Nero.DeviceManagerLibrary;
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Keeps, per device, the sync settings and the last-synced dates in one XML file shared by
    /// all devices, beside RemotePCFolder.xml.
    /// </summary>
    public class SyncSettingDataService : ISyncSettingDataService
    {
        #region Fields

        private const string xmlRootName = "SyncSettings";

        private readonly string deviceId;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncSettingDataService"/> class for one device.
        /// </summary>
        /// <param name="deviceId">The id of the device whose settings are kept.</param>
        public SyncSettingDataService(string deviceId)
        {
            this.deviceId = deviceId;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the settings of the device; set by LoadDataFromXml.
        /// </summary>
        public SyncSettingData SyncSettingData { get; set; }

        /// <summary>
        /// Gets the path of the settings file.
        /// </summary>
        private static string SyncSettingXmlFilePath
        {
            get
            {
                return Path.Combine(DeviceDBHelper.DeviceFolderPath, "SyncSetting.xml");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the device's settings; a device without stored settings gets empty lists.
        /// </summary>
        public void LoadDataFromXml()
        {
            XElement node = LoadDeviceNode(LoadDocument());
            SyncSettingData = new SyncSettingData(
                (string)node.Element("SyncMediaPriority"),
                (string)node.Element("SyncPimPriority"),
                (string)node.Element("DocumentRootPath"),
                Values(node, "ExternalPlaylist"),
                Values(node, "Playlist").Select(value => long.Parse(value, CultureInfo.InvariantCulture)).ToList(),
                Values(node, "Album").Select(value => long.Parse(value, CultureInfo.InvariantCulture)).ToList(),
                Values(node, "PersonGroup").Select(value => long.Parse(value, CultureInfo.InvariantCulture)).ToList(),
                Values(node, "Document"),
                Values(node, "Account"),
                Values(node, "SyncType"));
        }

        /// <summary>
        /// Writes the device's settings, keeping its last-synced dates.
        /// </summary>
        public void SaveDataToXml()
        {
            XDocument document = LoadDocument();
            XElement node = LoadDeviceNode(document);
            node.Elements().Where(element => !element.Name.LocalName.StartsWith("Last", StringComparison.Ordinal)).Remove();
            node.Add(new XElement("SyncMediaPriority", ReminderKey(SyncSettingData.SyncMediaPriority)),
                new XElement("SyncPimPriority", ReminderKey(SyncSettingData.SyncPimPriority)),
                new XElement("DocumentRootPath", SyncSettingData.DocumentRootPath ?? string.Empty),
                Elements("ExternalPlaylist", SyncSettingData.ExternalPlaylistNameList),
                Elements("Playlist", SyncSettingData.PlaylistIdList),
                Elements("Album", SyncSettingData.AlbumIdList),
                Elements("PersonGroup", SyncSettingData.PersonGroupIdList),
                Elements("Document", SyncSettingData.DocumentNameList),
                Elements("Account", SyncSettingData.AccountList),
                Elements("SyncType", SyncSettingData.PCSyncTypeList));
            document.Save(SyncSettingXmlFilePath);
        }

        /// <summary>
        /// Replaces the stored collection choices with the given external playlists, playlists,
        /// albums and person groups.
        /// </summary>
        public void SaveMediaCollections(IList<string> externalPlaylists, IList<long> playlists, IList<long> albums, IList<long> personGroups)
        {
            XDocument document = LoadDocument();
            XElement node = LoadDeviceNode(document);
            node.Elements().Where(element => element.Name == "ExternalPlaylist" || element.Name == "Playlist"
                || element.Name == "Album" || element.Name == "PersonGroup").Remove();
            node.Add(Elements("ExternalPlaylist", externalPlaylists), Elements("Playlist", playlists),
                Elements("Album", albums), Elements("PersonGroup", personGroups));
            document.Save(SyncSettingXmlFilePath);
        }

        /// <summary>
        /// Gets the date of the device's last media sync; DateTime.MinValue when it never synced.
        /// </summary>
        public DateTime GetLastSyncedByDeviceId()
        {
            return GetDate("LastSynced");
        }

        /// <summary>
        /// Records the date of the device's last media sync.
        /// </summary>
        public void SetLastSyncedByDeviceId(DateTime date)
        {
            SetDate("LastSynced", date);
        }

        /// <summary>
        /// Gets the date of the device's last Outlook contacts sync; DateTime.MinValue when it never synced.
        /// </summary>
        public DateTime GetLastOutlookSyncedByDeviceId()
        {
            return GetDate("LastOutlookSynced");
        }

        /// <summary>
        /// Records the date of the device's last Outlook contacts sync.
        /// </summary>
        public void SetLastOutlookSyncedByDeviceId(DateTime date)
        {
            SetDate("LastOutlookSynced", date);
        }

        /// <summary>
        /// Gets the date of the device's last Outlook Express contacts sync; DateTime.MinValue when it never synced.
        /// </summary>
        public DateTime GetLastOutlookExpressSyncedByDeviceId()
        {
            return GetDate("LastOutlookExpressSynced");
        }

        /// <summary>
        /// Records the date of the device's last Outlook Express contacts sync.
        /// </summary>
        public void SetLastOutlookExpressSyncedByDeviceId(DateTime date)
        {
            SetDate("LastOutlookExpressSynced", date);
        }

        /// <summary>
        /// Reads one date of the device; DateTime.MinValue when it is not stored.
        /// </summary>
        private DateTime GetDate(string name)
        {
            string value = (string)LoadDeviceNode(LoadDocument()).Element(name);
            return value == null ? DateTime.MinValue : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Writes one date of the device.
        /// </summary>
        private void SetDate(string name, DateTime date)
        {
            XDocument document = LoadDocument();
            LoadDeviceNode(document).SetElementValue(name, date.ToString("o", CultureInfo.InvariantCulture));
            document.Save(SyncSettingXmlFilePath);
        }

        /// <summary>
        /// Loads the settings file, or a document with the empty root when none exists.
        /// </summary>
        private static XDocument LoadDocument()
        {
            return File.Exists(SyncSettingXmlFilePath) ? XDocument.Load(SyncSettingXmlFilePath) : new XDocument(new XElement(xmlRootName));
        }

        /// <summary>
        /// Finds the device's node in the document, adding an empty one when it is missing.
        /// </summary>
        private XElement LoadDeviceNode(XDocument document)
        {
            XElement node = document.Root.Elements("Device").FirstOrDefault(element => (string)element.Attribute("Id") == deviceId);
            if (node == null)
            {
                node = new XElement("Device", new XAttribute("Id", deviceId));
                document.Root.Add(node);
            }

            return node;
        }

        /// <summary>
        /// Gets the values of the child elements of the given name.
        /// </summary>
        private static IList<string> Values(XElement node, string name)
        {
            return node.Elements(name).Select(element => element.Value).ToList();
        }

        /// <summary>
        /// Makes one element of the given name for each value; none for a null list.
        /// </summary>
        private static IEnumerable<XElement> Elements<T>(string name, IEnumerable<T> values)
        {
            return (values ?? Enumerable.Empty<T>()).Select(value => new XElement(name, Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Gets the key that SyncSettingHelper.GetSyncReminderByKey turns back into the reminder.
        /// </summary>
        private static string ReminderKey(SyncReminder reminder)
        {
            switch (reminder)
            {
                case SyncReminder.OverwriteSource:
                    return "OverwriteSource";
                case SyncReminder.OverwriteTarget:
                    return "OverwriteTarget";
                case SyncReminder.KeepTheNewerOne:
                    return "KeepTheNewerOne";
                default:
                    return string.Empty;
            }
        }

        #endregion
    }
}
