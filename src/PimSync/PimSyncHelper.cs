using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using DesktopClientLib.Services;
using DesktopClientLib.ServiceHttpClient;
using SyncLibrary;
using SyncLibrary.Framework;

namespace DeviceSync.PimSync
{
    using Microsoft.Win32;
    using NAddrBookAccessLib;
    /// <summary>
    /// Single shared helper that finds Outlook or Outlook Express through their App Paths registry
    /// keys and owns the address book manager, mail client and connector built on them.
    /// </summary>
    public sealed class OutlookConnectorHelper : IDisposable
    {
        /// <summary>
        /// Created when the type is first used, so its constructor's registry reads run once for
        /// the shared instance.
        /// </summary>
        private static readonly OutlookConnectorHelper instance = new OutlookConnectorHelper();

        private readonly string outlookRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE";
        private readonly string expressRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\msimn.exe";

        private IConnector connector;
        private MailClient outlookClient;
        private INAddrBookManager manager;
        private string outlookInstalledPath;
        private string expressInstalledPath;

        public OutlookConnectorHelper()
        {
            // Reading this property fills both cached install paths from the registry before any
            // caller asks for them.
            bool test = this.IsOutlookInstalled;
        }

        public static OutlookConnectorHelper Instance
        {
            get
            {
                return instance;
            }
        }

        public string OutlookInstalledPath
        {
            get
            {
                // Only a non-empty path is cached, so while the client is missing every read
                // queries the registry again.
                if (string.IsNullOrEmpty(this.outlookInstalledPath))
                {
                    // An empty value name reads the key's default value, which holds the
                    // executable path; a missing key or value gives null.
                    var registryValue = Registry.GetValue(this.outlookRegistryPath, string.Empty, null);
                    this.outlookInstalledPath = registryValue as string;
                }

                return this.outlookInstalledPath;
            }
        }

        public string ExpressInstalledPath
        {
            get
            {
                if (string.IsNullOrEmpty(this.expressInstalledPath))
                {
                    var registryValue = Registry.GetValue(this.expressRegistryPath, string.Empty, null);
                    this.expressInstalledPath = registryValue as string;
                }

                return this.expressInstalledPath;
            }
        }

        public bool IsOutlookInstalled
        {
            get
            {
                // Either client counts as installed; false only when both paths are null or empty.
                if (string.IsNullOrEmpty(this.OutlookInstalledPath) && string.IsNullOrEmpty(this.ExpressInstalledPath))
                {
                    return false;
                }
                return true;
            }
        }

        public IList<string> OutlookAccounts
        {
            get
            {
                var result = new List<string>();
                if (!this.IsOutlookInstalled)
                {
                    return result;
                }

                if (!string.IsNullOrEmpty(this.OutlookInstalledPath))
                {
                    result.Add(string.Format(CultureInfo.CurrentCulture, "Outlook account - {0}\\{1}", Environment.UserDomainName, Environment.UserName));
                }
                if (!string.IsNullOrEmpty(this.ExpressInstalledPath))
                {
                    result.Add(string.Format(CultureInfo.CurrentCulture, "Express account - {0}\\{1}", Environment.UserDomainName, Environment.UserName));
                }

                return result;
            }
        }

        /// <summary>
        /// Takes the first client named exactly "Microsoft Outlook" or "Outlook Express", whichever
        /// the manager lists first; a null address book ends the search and leaves outlookClient
        /// as it was, which InitConnector has cleared.
        /// </summary>
        private MailClient GetOutlookClient()
        {
            try
            {
                if (this.manager == null)
                {
                    this.manager = new NAddrBookManagerClass();
                }

                var mailClients = this.manager.GetAllMailClients();
                INAddrBook addrBook;
                foreach (var mailClient in mailClients)
                {
                    // The match is exact and case-sensitive.
                    if (mailClient.Equals("Microsoft Outlook") || mailClient.Equals("Outlook Express"))
                    {
                        addrBook = this.manager.GetAddrBook(mailClient);
                        if (addrBook == null)
                        {
                            break;
                        }

                        this.outlookClient = new MailClient(mailClient, addrBook);
                        break;
                    }
                }
            }
            catch (AccessViolationException)
            {
                // There is a memory access conflict when destructing mailclient, it is a known COM issue, we should ignore it
            }

            // Null when no match is found, since InitConnector clears the client first.
            return this.outlookClient;
        }

        /// <summary>
        /// Init outlook connector
        /// </summary>
        private void InitConnector()
        {
            try
            {
                //// release the connector and client that an earlier call built
                this.Dispose();
                this.GetOutlookClient();
                if (this.outlookClient != null)
                {
                    this.connector = new MAPIConnector(this.outlookClient);
                    if (this.connector != null)
                    {
                        if (!this.connector.Connect())
                        {
                            //// if failed to connect,clean the resources
                            this.Clean();
                            this.connector.Dispose();
                            this.connector = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A FileNotFoundException is swallowed; any other exception is rethrown.
                if (ex is System.IO.FileNotFoundException)
                {
                    //// no Outlook installed. ignore it
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Get outlook mail client of the specified email address
        /// </summary>
        /// <param name="pimAccountName">account name, one of Outlook or express, eg. Outlook account - DOMAIN\user</param>
        /// <returns>Return the Outlook related MailClient instance</returns>
        private MailClient GetOutlookClient(string pimAccountName)
        {
            try
            {
                if (this.manager == null)
                {
                    this.manager = new NAddrBookManagerClass();
                }

                var mailClients = this.manager.GetAllMailClients();
                // Any name without the Express prefix, compared ignoring case, selects Microsoft
                // Outlook.
                var clientApp = pimAccountName.StartsWith("Express account - ", StringComparison.CurrentCultureIgnoreCase) ? "Outlook Express" : "Microsoft Outlook";
                INAddrBook addrBook;
                foreach (var mailClient in mailClients)
                {
                    if (mailClient.Equals(clientApp))
                    {
                        addrBook = this.manager.GetAddrBook(mailClient);
                        if (addrBook == null)
                        {
                            break;
                        }

                        this.outlookClient = new MailClient(mailClient, addrBook);
                        break;
                    }
                }
            }
            catch (AccessViolationException)
            {
                //// There is a memory access conflict when destructing mailclient, it is a known COM issue, we should ignore it
            }

            return this.outlookClient;
        }
        private void InitConnector(string pimAccountName)
        {
            try
            {
                //// release the connector and client that an earlier call built
                this.Dispose();
                this.GetOutlookClient(pimAccountName);
                if (this.outlookClient != null)
                {
                    this.connector = new MAPIConnector(this.outlookClient);
                    if (this.connector != null)
                    {
                        if (!this.connector.Connect())
                        {
                            //// if failed to connect,clean the resources
                            this.Clean();
                            this.connector.Dispose();
                            this.connector = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is System.IO.FileNotFoundException)
                {
                    //// no Outlook installed. ignore it
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Connects only when a client is installed; otherwise the connector stays null.
        /// </summary>
        public void ConstructConnector()
        {
            if (this.IsOutlookInstalled)
            {
                this.InitConnector();
            }
        }
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        public IConnector ContactConnector
        {
            get
            {
                // Reading this fills the install path caches; the result itself is not used.
                bool val = this.IsOutlookInstalled;

                if (this.connector == null)
                {
                    //// invit you invoke InitConnector() before getting it
                    return null;
                }

                return this.connector;
            }
        }

        /// <summary>
        /// Get Contact connector by the specified pim account.
        /// </summary>
        /// <param name="pimAccountName">account name</param>
        /// <returns>return null, if there is no such account; otherwise, return a valid connector</returns>
        public IConnector GetContactConnector(string pimAccountName)
        {
            if (!this.IsOutlookInstalled)
            {
                throw new InvalidOperationException("Outlook is not installed yet.");
            }

            this.InitConnector(pimAccountName);
            if (this.connector == null)
            {
                //// invit you invoke InitConnector() before getting it
                return null;
            }

            return this.connector;
        }

        /// <summary>
        /// Clean runs first, so the client and COM manager are released before the connector is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            this.Clean();
            if (this.connector != null)
            {
                //// release unmanaged resources for COM interop
                this.connector.Dispose();
                this.connector = null;
            }
        }

        public void Clean()
        {
            if (this.outlookClient != null)
            {
                this.outlookClient.Dispose();
                this.outlookClient = null;
            }

            if (this.manager != null)
            {
                //// Release unmanaed resources for COM interop
                if (System.Runtime.InteropServices.Marshal.IsComObject(this.manager))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(this.manager);
                }
                this.manager = null;
            }
        }
    }
    public static class PimSyncHelper
    {
        /// <summary>
        /// Init && get contact connector
        /// </summary>
        /// <param name="pimAccountName">the account to connect</param>
        /// <returns>contact connector instance</returns>
        /// <exception cref="System.InvalidOperationException"> thrown when your PC didn't install Outlook and Outlook Express</exception>
        public static IConnector ContactConnector(string pimAccountName)
        {
            OutlookConnectorHelper connectorHelper = new OutlookConnectorHelper();
            return connectorHelper.GetContactConnector(pimAccountName);
        }

        /// <summary>
        /// Return all Outlook contacts.
        /// </summary>
        /// <param name="connector">Outlook Connector</param>
        /// <returns>return outlook contacts list</returns>
        private static ICollection<PSRawContact> GetOutlookContacts(IConnector connector)
        {
            if (connector == null)
            {
                throw new InvalidOperationException("outlook connect.");
            }

            System.Collections.Generic.ICollection<PSRawContact> contactList = null;
            contactList = connector.GetContactDataSet(null, true);

            foreach (var entity in contactList)
            {
                // A null iDeleted counts as deleted, and so does any non-zero value.
                var res = PimSyncWidget.AddData(
                                  false,
                                  entity.metadata.sSync1,
                                  entity.metadata.iDeleted != 0 || (entity.metadata.iDeleted == null),
                                  long.Parse(entity.metadata.sSync2, CultureInfo.CurrentCulture));
                if (!res)
                {
                    // The first failed insert stops recording, but the full list is still
                    // returned.
                    break;
                }
            }

            return contactList;
        }

        /// <summary>
        /// serviceClientCache
        /// </summary>
        private static Dictionary<Uri, DesktopClientLib.ServiceHttpClient.ServiceClient> serviceClientCache = new Dictionary<Uri, DesktopClientLib.ServiceHttpClient.ServiceClient>();

        /// <summary>
        /// Build pim service client and persist to variable serviceClientCache
        /// </summary>
        /// <param name="engineData">The engineData to build services client</param>
        /// <returns>The pim service client</returns>
        public static DesktopClientLib.ServiceHttpClient.ServiceClient BuildPimServiceClient(OlympSyncEngineData engineData)
        {
            if (engineData == null)
            {
                throw new ArgumentNullException("engineData");
            }

            Uri deviceUri = ((Nero.DeviceManagerLibrary.DeviceItem)engineData.DeviceItem).DeviceUrl;
            if (deviceUri == null)
            {
                throw new InvalidOperationException("Device Url");
            }

            DesktopClientLib.ServiceHttpClient.ServiceClient pimServiceClient = null;
            try
            {
                // A cached client is reused even if its device has gone, which is why alive() runs
                // on every call.
                if (serviceClientCache.ContainsKey(deviceUri))
                {
                    pimServiceClient = serviceClientCache[deviceUri];
                }
                else
                {
                    pimServiceClient = new DesktopClientLib.ServiceHttpClient.ServiceClient(((Nero.DeviceManagerLibrary.DeviceItem)engineData.DeviceItem).DeviceUrl);
                    serviceClientCache.Add(deviceUri, pimServiceClient);
                }
            }
            catch (ServiceClientException)
            {
                //// service is not avaliable, device may be disconnected.
                throw;
            }

            //// alive() method will throw a ServiceClientException when the service is not avaliable.
            try
            {
                DesktopClientLib.Services.DiverseService.alive(pimServiceClient, null);
            }
            catch (ServiceClientException)
            {
                // An unreachable service gives null rather than an exception, while a client that
                // could not be built throws; the cached entry is not removed.
                return null;
            }

            return pimServiceClient;
        }
        /// <summary>
        /// Init the PimSyncWidget database to save all PimSyncData info.
        /// </summary>
        public static void PreparePimSync()
        {
            PimSyncWidget.InitSyncDatabase();
        }

        /// <summary>
        /// Clear the PimSyncWidget database to save all PimSyncData info.
        /// </summary>
        public static void ClearPimSync()
        {
            PimSyncWidget.ClearSyncDatabase();
        }

        /// <summary>
        /// Returns null when there is no connector or the device service fails, and throws only for
        /// the other null arguments.
        /// </summary>
        public static ContactsSyncHandler CreatePimSyncHandle(IConnector connector, DesktopClientLib.ServiceHttpClient.ServiceClient pimServiceClient, ContactInformation contactInformation)
        {
            if (connector == null)
            {
                return null;
            }

            if (pimServiceClient == null)
            {
                throw new ArgumentNullException("pimServiceClient");
            }

            if (contactInformation == null)
            {
                throw new ArgumentNullException("contactInformation");
            }

            //// get SyncAcount
            DesktopClientLib.Services.CollectionOfPSRawContactMetaData devMetaDatas = null;
            var pimSyncAccountType = default(DesktopClientLib.Services.syncAccountType);
            try
            {
                pimSyncAccountType = ContactsService.getSyncAccountType(pimServiceClient, null);
                // prepareForSyncing must run before the metadata and sync control reads, which use
                // the same account and account type.
                ContactsService.prepareForSyncing(pimServiceClient, connector.AccountName, pimSyncAccountType.Value, false, null);
                devMetaDatas = ContactsService.getMetaDataOfRawContacts(pimServiceClient, connector.AccountName, pimSyncAccountType.Value, null);
            }
            catch (ServiceClientException)
            {
                //// prepareForSyncing or getMetaDataOfRawContacts may throw this exception, diconnect connection if it has.
                return null;
            }

            //// get device metadata for db
            HashSet<string> devIDs = new HashSet<string>();
            // devMetaDatas is not null-checked here; only its list is.
            if (devMetaDatas.contactsMetaData != null)
            {
                foreach (var c in devMetaDatas.contactsMetaData)
                {
                    // Cancellation keeps the ids recorded so far; the handler is still built with
                    // that partial set.
                    if (SyncEngineHelper.Instance.IsCanceled)
                    {
                        break;
                    }

                    var devId = c.lID.ToString();
                    var version = c.iVersion.Value;
                    // Deleted only when iDeleted is specified and is non-zero or null.
                    var deleted = c.iDeletedSpecified && (c.iDeleted != 0 || (c.iDeleted == null));
                    var result = PimSyncWidget.AddData(true, devId, deleted, version);
                    if (!result)
                    {
                        break;
                    }

                    devIDs.Add(devId);
                }
            }

            //// getSyncControl()
            DesktopClientLib.Services.CollectionOfSyncControlItem syncControl = null;
            try
            {
                syncControl = ContactsService.getSyncControl(pimServiceClient, connector.AccountName, pimSyncAccountType.Value, null);
            }
            catch (ServiceClientException)
            {
                //// getSyncControl may throw this exception, diconnect connection if it has.
                return null;
            }

            //// get optimization
            if (syncControl != null && syncControl.syncControlItem != null)
            {
                foreach (var sc in syncControl.syncControlItem)
                {
                    if (SyncEngineHelper.Instance.IsCanceled)
                    {
                        break;
                    }
                    // Stores the local and remote ids with their read (R) and write (W) versions
                    // for each pair, used later to decide what changed.
                    PimSyncWidget.AddVersionTracking(
                                    sc.localEntryID, sc.remoteEntryID,
                                    sc.localVersionR, sc.remoteVersionR,
                                    sc.localVersionW, sc.remoteVersionW);
                }
            }

            //// get outlook contacts
            var pimData = GetOutlookContacts(connector);
            return new ContactsSyncHandler(pimServiceClient, connector, contactInformation, pimSyncAccountType, syncControl, devIDs, pimData, 0, 0, null);
        }

        /// <summary>
        /// Compare the modified contacts and returns the result info so that the caller can do corresponding sync actions.
        /// </summary>
        /// <param name="syncSetting">The flags that is aggregated by SyncFlag</param>
        /// <returns>Return the comparison result</returns>
        public static IEnumerable<SyncCompareResultData<PimSyncData>> ComparePimSyncData(ulong syncSetting)
        {
            var result = new List<SyncCompareResultData<PimSyncData>>();
            var modifiedItems = PimSyncWidget.GetModifiedContacts(syncSetting);
            if (modifiedItems != null)
            {
                foreach (var item in modifiedItems)
                {
                    SyncItemStatus syncItemStatus;
                    if (item.IsLeftToRight)
                    {
                        if (item.IsLeftDeleted)
                        {
                            syncItemStatus = SyncItemStatus.OverwriteTarget;
                        }
                        else
                        {
                            syncItemStatus = SyncItemStatus.UpdateTarget;
                        }
                    }
                    else
                    {
                        if (item.IsRightDeleted)
                        {
                            // When the Refresh bit is set in syncSetting, device-side deletions are
                            // skipped instead of being overwritten on the source.
                            if ((syncSetting & (ulong)SyncPolicies.Refresh) != 0UL)
                            {
                                continue;
                            }

                            syncItemStatus = SyncItemStatus.OverwriteSource;
                        }
                        else
                        {
                            syncItemStatus = SyncItemStatus.UpdateSource;
                        }

                    }

                    result.Add(new SyncCompareResultData<PimSyncData> { Data = item, ItemStatus = syncItemStatus });
                }
            }

            var addedItems = PimSyncWidget.GetAddedContacts(syncSetting);
            {
                if (addedItems != null)
                {
                    var lst = addedItems.Select(item => new SyncCompareResultData<PimSyncData>
                    {
                        Data = item,
                        ItemStatus = SyncItemStatus.Create
                    });
                    foreach (var item in lst)
                    {
                        result.Add(item);
                    }
                }
            }

            var deletedItems = PimSyncWidget.GetDeletedContacts(syncSetting);
            {
                if (deletedItems != null)
                {
                    // Except removes items also returned as added, so one item never gets both
                    // Create and OverwriteTarget; it relies on PimSyncData equality.
                    var secondCompare = deletedItems.Except(addedItems ?? Enumerable.Empty<PimSyncData>());
                    var lst = secondCompare.Select(item => new SyncCompareResultData<PimSyncData>
                    {
                        Data = item,
                        ItemStatus = SyncItemStatus.OverwriteTarget
                    });
                    foreach (var item in lst)
                    {
                        result.Add(item);
                    }
                }
            }

            return result;
        }
    }
}
