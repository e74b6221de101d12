/*
 * Keeps a per-ID mapping of local folder paths to remote folder paths in one shared
 * RemotePCFolder.xml file under the device folder. LoadDataFromXml reads the block whose PCId
 * matches the target device's DeviceId, and passes each Path attribute and element text pair into
 * the device's local-to-remote dictionary. UpdateRemotePCFolderNode adds a PCId block and a
 * RemoteFolder entry when they are missing, and rewrites the file only then. Both methods first
 * create a file with an empty RemotePCFolders root if none exists, so a missing file does not make
 * the load fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Nero.DeviceManagerLibrary;

namespace DeviceSync
{
    public class IndexFolderRemotePCFolderConverter
    {
        //rootName
        private const string xmlRootName = "RemotePCFolders";

        /// <summary>
        /// May be null; LoadDataFromXml then returns without creating or reading the file.
        /// </summary>
        private DeviceItem targetDevice;
        public IndexFolderRemotePCFolderConverter(DeviceItem targetDevice)
        {
            this.targetDevice = targetDevice;
        }

        public void LoadDataFromXml()
        {
            /*<RemotePCFolders>
              <RemotePCFolder>
                <PCId>{7832663D-26E3-4BEB-8843-009D94A17B11}</PCId>
                <RemoteFolder Path="C:/User/Documents/Download">E:/Remote/Download</RemoteFolder>
                <RemoteFolder Path="C:/User/Documents/Download">E:/Remote/Download</RemoteFolder>
              </RemotePCFolder>
              <RemotePCFolder>
                <PCId>{745E4B09-6850-40E4-B3CB-0113979434E4}</PCId>
                <RemoteFolder Path="C:/User/Documents/Download">E:/Remote/Download</RemoteFolder>
                <RemoteFolder Path="C:/User/Documents/Download">E:/Remote/Download</RemoteFolder>
              </RemotePCFolder>
            </RemotePCFolders>
             */
            if (targetDevice == null)
            {
                return;
            }
            CreateXmlFileIfMissing();

            XElement xElement = XElement.Load(RemotePCFolderXmlFilePath);
            IEnumerable<XElement> nodes =
                from element in xElement.Elements("RemotePCFolder")
                where (string)element.Element("PCId") == targetDevice.DeviceId
                select element;
            // Only the first block with a matching PCId is read; later blocks with the same ID are
            // ignored.
            XElement node = nodes.FirstOrDefault();
            if (node != null)
            {
                foreach (var folderNode in node.Elements("RemoteFolder"))
                {
                    // The Path attribute is the local folder and the element text is the remote
                    // folder, so Path="C:/A" with text "E:/B" maps C:/A to E:/B.
                    targetDevice.UpdateLocal2RemoteDictionary((string)folderNode.Attribute("Path"), folderNode.Value);
                }
            }
        }

        private static void CreateXmlFileIfMissing()
        {
            if (!File.Exists(RemotePCFolderXmlFilePath))
            {
                XDocument xd = new XDocument(new XElement(xmlRootName));
                xd.Save(RemotePCFolderXmlFilePath);
            }
        }

        /// <summary>
        /// An entry matches only when both its source and its target are equal to the arguments.
        /// The same source with a new target therefore adds a second RemoteFolder entry rather than
        /// replacing the old one.
        /// </summary>
        public static void UpdateRemotePCFolderNode(string deviceId, string sourcePath, string targetPath)
        {
            bool changed = false;
            CreateXmlFileIfMissing();
            XElement xElement = XElement.Load(RemotePCFolderXmlFilePath);

            IEnumerable<XElement> deviceNodes =
                from element in xElement.Elements("RemotePCFolder")
                where (string)element.Element("PCId") == deviceId
                select element;
            XElement deviceNode = deviceNodes.FirstOrDefault();
            if (deviceNode == null)
            {
                changed = true;
                XElement newDeviceNode = new XElement("RemotePCFolder");
                xElement.Add(newDeviceNode);
                XElement idElement = new XElement("PCId");
                newDeviceNode.Add(idElement);
                // SetElementValue fills the PCId element just added instead of creating a second
                // one.
                newDeviceNode.SetElementValue("PCId", deviceId);
                deviceNode = newDeviceNode;
            }
            IEnumerable<XElement> nodes =
                from element in deviceNode.Elements("RemoteFolder").Where(element => element.Value == targetPath)
                where (string)element.Attribute("Path") == sourcePath
                select element;
            XElement node = nodes.FirstOrDefault();
            if (node == null)
            {
                changed = true;
                XElement newNode = new XElement("RemoteFolder");

                deviceNode.Add(newNode);
                newNode.SetValue(targetPath);
                newNode.SetAttributeValue("Path", sourcePath);
                node = newNode;
            }
            // The file is rewritten only when a node was added, so repeating a call with the same
            // three values leaves the file untouched.
            if (changed)
            {
                // A null encoding makes the writer use UTF-8; the output is indented.
                XmlTextWriter textWriter = new XmlTextWriter(RemotePCFolderXmlFilePath, null);
                textWriter.Formatting = Formatting.Indented;
                xElement.WriteTo(textWriter);
                textWriter.Close();
            }
            
        }



        /// <summary>
        /// Computed on each access from DeviceDBHelper.DeviceFolderPath, so every instance and both
        /// methods share one file.
        /// </summary>
        public static string RemotePCFolderXmlFilePath
        {
            get
            {
                return Path.Combine(DeviceDBHelper.DeviceFolderPath,"RemotePCFolder.xml");
            }
        }
    }
}
