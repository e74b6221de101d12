/*
 * Carries one contact sync run between two sides. The left side is read and written through
 * ContactsService over the ServiceClient and addressed by numeric ids; the right side is reached
 * through the IConnector. Each per-contact callback copies or deletes one contact, keeps
 * syncVersionIndexer current, and notes the touched pair in the deleted, changed or added set.
 * SyncEnded then sends those sets to the service as control-record deletes, updates and adds. When
 * ContactInformation.IsEnable is set, contacts are read from its ContactTable instead of fetched
 * live.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DesktopClientLib.ServiceHttpClient;
using DesktopClientLib.Services;
using NAddrBookAccessLib;

namespace DeviceSync.PimSync
{
	public class ContactsSyncHandler : INSSyncHandler
	{
	    /// <summary>
	    /// Bit tested against PimSyncWidget.SyncOptions. When the bit is clear, UpdateContact and
	    /// updateRawContact get true as their flag. For options 129, 129 &amp; 128 = 128, so they
	    /// get false; for options 1 they get true.
	    /// </summary>
	    private const ulong SyncOptionSyncNotes = 128UL;

	    /// <summary>
	    /// Grows by progressPerContact on each per-contact callback that does not return early on a
	    /// ServiceClientException. For example, a start of 10 and a step of 0.5 give 12 after four
	    /// such calls.
	    /// </summary>
	    private float currentProgress;
	    private int countOfSyncedContacts;
	    private float progressPerContact;

        // Active Sync Parameters of calls to phone/app.
        private int totalTimeOfUpdatingToApp = 0;
        /// <summary>
        /// Time totals are sums of Environment.TickCount differences in milliseconds. Some are
        /// added only when a call reports success, while some counts are bumped before the call, so
        /// a count and its time total may cover different calls.
        /// </summary>
        private int totalCountOfUpdatedContactsToApp = 0;
        private int totalTimeOfAddingToApp = 0;
        private int totalCountOfAddedContactsToApp = 0;
        private int totalTimeOfDeletingFromApp = 0;
        private int totalCountOfDeletedContactsFromApp = 0;
        private int totalTimeOfUpdatingToPhone = 0;
        private int totalCountOfUpdatedContactsToPhone = 0;
        private int totalTimeOfAddingToPhone = 0;
        private int totalCountOfAddedContactsToPhone = 0;
        private int totalTimeOfDeletingFromPhone = 0;
        private int totalCountOfDeletedContactsFromPhone = 0;
        private int totalCountOfConflictedContacts = 0;

        /// <summary>
        /// These three totals are filled only by SyncEnded, around its three service batches.
        /// </summary>
        private int totalTimeOfDeletingMetadataToPhone = 0;
        private int totalTimeOfAddingMetadataToPhone = 0;        
        private int totalTimeOfUpdatingMetadataToPhone = 0;

        private int totalCountOfGettingFromPhone = 0;
        private int totalTimeOfGettingFromPhone = 0;
        private int totalCountOfGettingFromApp = 0;
        private int totalTimeOfGettingFromApp = 0;


		private ServiceClient serviceClient;
	    private IConnector connector;
		private ContactInformation contactInformation;
		public IConnector Connector
		{
			get { return connector;  }
		}

        public ContactInformation ContactInformation
		{
			get { return contactInformation; }
		}

		private bool isRunning = true;
		private syncAccountType accountType;
		/// <summary>
		/// Left ids passed in as leftContactIds and kept by reference, not copied. UpdateLeft calls
		/// removeRawContact only for ids in this set.
		/// </summary>
		private HashSet<string> phoneMetadatas;
		/// <summary>
		/// Version records keyed by the (localEntryID, remoteEntryID) pair. The map is seeded from
		/// controlItems and updated by the callbacks. SyncEnded sends only those changed or added
		/// keys that still have a record here.
		/// </summary>
		private Dictionary<KeyValuePair<string, string>, SyncControlItem> syncVersionIndexer =
			new Dictionary<KeyValuePair<string, string>, SyncControlItem>();
		/// <summary>
		/// Pairs whose control records SyncEnded deletes. Membership also stops the same pair from
		/// being deleted twice within the run.
		/// </summary>
		private HashSet<KeyValuePair<string, string>>  deletedSyncVersion = new HashSet<KeyValuePair<string, string>>();
		private HashSet<KeyValuePair<string, string>>  changedSyncVersion = new HashSet<KeyValuePair<string, string>>();
		private HashSet<KeyValuePair<string, string>>  addedSyncVersion = new HashSet<KeyValuePair<string, string>>();

		private HashSet<string>  rightContactIds = new HashSet<string>();
        private OnReadyStateChangeListener stateListener;

	    public ContactsSyncHandler(ServiceClient sc, IConnector connector, ContactInformation contactInformation, syncAccountType accountType,
			CollectionOfSyncControlItem controlItems, HashSet<string> leftContactIds, ICollection<PSRawContact> rightContacts,
			float progressPerContact, float currentProgress, OnReadyStateChangeListener stateListener)
		{
			serviceClient = sc;
			this.connector = connector;
			this.contactInformation = contactInformation;
			this.accountType = accountType;
			// Dictionary.Add throws ArgumentException if two control items share the same local
			// and remote id pair.
			if (controlItems != null && controlItems.syncControlItem != null)
			{
				foreach (var item in controlItems.syncControlItem)
				{
					syncVersionIndexer.Add(new KeyValuePair<string, string>(item.localEntryID, item.remoteEntryID), item);
				}
			}
			phoneMetadatas = leftContactIds;
			this.currentProgress = currentProgress;
			this.progressPerContact = progressPerContact;
			this.countOfSyncedContacts = 0;

			if (rightContacts != null)
			{
				foreach (var item in rightContacts)
				{
					rightContactIds.Add(item.metadata.sSync1);
				}
			}
            this.stateListener = stateListener;
		}

	    public bool SyncStarted()
	    {
            // Resets only the timing and count totals. Progress, countOfSyncedContacts, the
            // version map and the three pending key sets keep their values.
            totalTimeOfUpdatingToApp = 0;
            totalCountOfUpdatedContactsToApp = 0;
            totalTimeOfAddingToApp = 0;
            totalCountOfAddedContactsToApp = 0;
            totalTimeOfDeletingFromApp = 0;
            totalCountOfDeletedContactsFromApp = 0;
            totalTimeOfUpdatingToPhone = 0;
            totalCountOfUpdatedContactsToPhone = 0;
            totalTimeOfAddingToPhone = 0;
            totalCountOfAddedContactsToPhone = 0;
            totalTimeOfDeletingFromPhone = 0;
            totalCountOfDeletedContactsFromPhone = 0;
            totalCountOfConflictedContacts = 0;

            totalTimeOfDeletingMetadataToPhone = 0;
            totalTimeOfAddingMetadataToPhone = 0;
            totalTimeOfUpdatingMetadataToPhone = 0;

            totalCountOfGettingFromPhone = 0;
            totalTimeOfGettingFromPhone = 0;
            totalCountOfGettingFromApp = 0;
            totalTimeOfGettingFromApp = 0;


            return isRunning;
	    }


	    /// <summary>
	    /// Flushes the pending sets to the service in three batches: deletes, then updates, then
	    /// adds. The first ServiceClientException returns false and skips the later batches. With
	    /// nothing pending, no call is made and true is returned. Because deletes go first, a pair
	    /// retired during the run has its old record removed before any new one is sent.
	    /// </summary>
	    public bool SyncEnded(bool canceled)
		{
            if (deletedSyncVersion.Count > 0)
			{
				try
				{
					// Each deleted pair becomes a ControlID that carries only the two entry ids;
					// no version data is sent for deletions.
					var ids = new ControlID[deletedSyncVersion.Count];
					int index = 0;
					foreach (var item in deletedSyncVersion)
					{
						var syncId = new ControlID();
						syncId.localEntryID = item.Key;
						syncId.remoteEntryID = item.Value;
						ids[index++] = syncId;
					}
					var c = new ArrayOfControlID();
					c.ControlID = ids;
                    int iTransTime = Environment.TickCount;
					ContactsService.deleteSyncControl(serviceClient, connector.AccountName, accountType.Value, c, stateListener);
                    totalTimeOfDeletingMetadataToPhone += Environment.TickCount - iTransTime;
				}
				catch (ServiceClientException e)
				{
					return false;
				}
			}
			// Changed keys are looked up again in the map. A pair removed from the map after it
			// was marked changed, for example deleted later in the run, is left out of the update
			// batch.
			var updatedSyncs = new List<SyncControlItem>();
			foreach (KeyValuePair<string, string> item in changedSyncVersion)
			{
				SyncControlItem controlItem;
				if (syncVersionIndexer.TryGetValue(item, out controlItem))
				{
					updatedSyncs.Add(controlItem);
				}
			}
			if (updatedSyncs.Count > 0)
			{
				var c = new ArrayOfSyncControlItem();
				c.SyncControlItem = updatedSyncs.ToArray();
				try
				{
                    int iTransTime = Environment.TickCount;
					ContactsService.updateSyncControl(serviceClient, connector.AccountName, accountType.Value, c, stateListener);
                    totalTimeOfUpdatingMetadataToPhone += Environment.TickCount - iTransTime;
				}
				catch (ServiceClientException e)
				{
					return false;
				}

			}

			// Added keys likewise go out only if their record is still in the map.
			var addedSyncs = new List<SyncControlItem>();
			foreach (KeyValuePair<string, string> item in addedSyncVersion)
			{
				SyncControlItem controlItem;
				if (syncVersionIndexer.TryGetValue(item, out controlItem))
				{
					addedSyncs.Add(controlItem);
				}
			}
			if (addedSyncs.Count > 0)
			{
				var c = new ArrayOfSyncControlItem();
				c.SyncControlItem = addedSyncs.ToArray();
				try
				{
                    int iTransTime = Environment.TickCount;
					ContactsService.addSyncControl(serviceClient, connector.AccountName, accountType.Value, c, stateListener);
                    totalTimeOfAddingMetadataToPhone += Environment.TickCount - iTransTime;
				}
				catch (ServiceClientException e)
				{
					return false;
				}

			}


			return true;
		}

		/// <summary>
		/// Copies one left contact to the right side through the connector, or deletes the right
		/// contact when isDeleting is set. Returns false only when reading the left contact throws
		/// ServiceClientException, and in that case progress is not advanced.
		/// </summary>
		public bool UpdateRight(string leftEntryId, string rightEntryId, string versionLeftId, string versionRightId, bool isDeleting)
		{
		    // Null ids become empty strings so the emptiness tests below can run. On the copy
		    // path, an empty right id means add and a non-empty one means update.
		    if (rightEntryId == null)
		    {
		        rightEntryId = "";
		    }
            if (leftEntryId == null)
            {
                leftEntryId = "";
            }

		    if (isDeleting)
			{
                // For deletes, an empty entry id falls back to the matching version id, so the
                // pair comes from whichever id is present.
                if (rightEntryId.Count() == 0)
                {
                    rightEntryId = versionRightId;
                }
                if (leftEntryId.Count() == 0)
                {
                    leftEntryId = versionLeftId;
                }
                var item = new KeyValuePair<string, string>(leftEntryId, rightEntryId);

                // A pair already in deletedSyncVersion is skipped, so the connector is not asked
                // to delete it again in this run.
                if (!deletedSyncVersion.Contains(item))
                {
                    totalCountOfDeletedContactsFromApp++;
                    int iTransTime = Environment.TickCount;
                    connector.DeleteContact(rightEntryId);
                    totalTimeOfDeletingFromApp += Environment.TickCount - iTransTime;

                    // The pair is recorded only when a left id is known after the fallback. With
                    // an empty left id, the right contact is still deleted but no control record
                    // is touched.
                    if (leftEntryId != null && leftEntryId.Count() > 0)
                    {
                        syncVersionIndexer.Remove(item);
                        deletedSyncVersion.Add(item);
                    }
				}
			}
			else
			{
                var syncAddress = new KeyValuePair<string, string>(leftEntryId, rightEntryId);
			    PSRawContact contact = null;
				try
				{
				    totalCountOfGettingFromPhone++;
                    int iTransTime = Environment.TickCount;
                    // With ContactInformation.IsEnable, the contact comes from ContactTable under
                    // (leftEntryId, true). Otherwise it is fetched by parsing leftEntryId as a
                    // long, so the id must be numeric.
                    contact = ContactInformation.IsEnable ? ContactInformation.ContactTable[new KeyValuePair<string, bool>(leftEntryId, true)] as PSRawContact: 
						ContactsService.getRawContact(serviceClient, long.Parse(leftEntryId), true, stateListener);
                    totalTimeOfGettingFromPhone += Environment.TickCount - iTransTime;
				}
				catch (ServiceClientException e)
				{
					return false;
				}
                string newVersionId = null;
                int iTime;

                if (rightEntryId == null || rightEntryId.Count() == 0)
				{
                    // add
                    newVersionId = null;
                    iTime = Environment.TickCount;
                    long remoteVersion = 0;

                    // AddContact returns the new remote version and, through the out argument, the
                    // new right id. A result of 0 or less records nothing, though progress still
                    // advances.
                    remoteVersion = connector.AddContact(contact, out newVersionId);
                    if (remoteVersion > 0)
				    {
                        totalTimeOfAddingToApp += Environment.TickCount - iTime;
                        totalCountOfAddedContactsToApp++;
						// The old pair (left id, versionRightId) is retired: it is queued for
						// control-record deletion and dropped from the map before the new pair is
						// recorded.
						var item = new KeyValuePair<string, string>(leftEntryId, versionRightId);	
						deletedSyncVersion.Add(item);
						syncVersionIndexer.Remove(item);
                        
                        // Example: left id 12, contact iVersion 7, and AddContact returning 3 with
                        // right id r9 give the record (12, r9), with local read and write versions
                        // 7 and remote read and write versions 3.
                        var newKey = new KeyValuePair<string, string>(leftEntryId, newVersionId);
						addedSyncVersion.Add(newKey);
                        var syncNode = new SyncControlItem();
                        syncNode.localEntryID = leftEntryId;
                        syncNode.localVersionR = contact.metadata.iVersion.Value;
                        syncNode.localVersionRSpecified = true;
                        syncNode.localVersionW = contact.metadata.iVersion.Value;
                        syncNode.localVersionWSpecified = true;
                        syncNode.remoteEntryID = newVersionId;
                        syncNode.remoteVersionR = remoteVersion;
                        syncNode.remoteVersionRSpecified = true;
                        syncNode.remoteVersionW = remoteVersion;
                        syncNode.remoteVersionWSpecified = true;
						syncVersionIndexer.Add(newKey, syncNode);
				    }
				}
				else
				{
                    // update
			        totalCountOfUpdatedContactsToApp++;
                    iTime = Environment.TickCount;

                    long newRemoteVersion = 0;
                    // Only a positive returned version counts as success. The update count is
                    // bumped whether or not the update succeeds.
                    newRemoteVersion = connector.UpdateContact(contact, rightEntryId,
                                                               (PimSyncWidget.SyncOptions & SyncOptionSyncNotes) == 0);

                    if (newRemoteVersion > 0)
                    {
                        totalTimeOfUpdatingToApp += Environment.TickCount - iTime;
                        SyncControlItem syncNode = null;
                        // Only an existing record for the (left, right) pair is refreshed. Its
                        // read and write versions are made equal: local ones to the contact's
                        // iVersion and remote ones to the returned version. The pair is then
                        // queued as changed; with no record, nothing is queued.
                        if (syncVersionIndexer.TryGetValue(syncAddress, out syncNode))
                        {
                            syncNode.localVersionR = contact.metadata.iVersion.Value;
                            syncNode.remoteVersionW = newRemoteVersion;
                            syncNode.localVersionW = syncNode.localVersionR;
                            syncNode.remoteVersionR = syncNode.remoteVersionW;

                            changedSyncVersion.Add(syncAddress);
                        }
                    }
				}
			}
			// Progress and the synced count advance on every path that reaches here, including
			// adds and updates that returned no positive version.
			currentProgress += progressPerContact;
            countOfSyncedContacts++;
			return isRunning;
		}

		/// <summary>
		/// Works like UpdateRight in the other direction: it copies one right contact into the left
		/// store through ContactsService, or deletes the left contact. The right id comes first in
		/// the argument list. A ServiceClientException from any service write returns false without
		/// advancing progress.
		/// </summary>
		public bool UpdateLeft(string rightEntryId, string leftEntryId, string versionRightId, string versionLeftId, bool isDeleting)
		{
            if (rightEntryId == null)
                rightEntryId = "";

            if (leftEntryId == null)
                leftEntryId = "";

            if (isDeleting)
			{
                if (rightEntryId.Count() == 0)
                {
                    rightEntryId = versionRightId;
                }
                if (leftEntryId.Count() == 0)
                {
                    leftEntryId = versionLeftId;
                }
                var item = new KeyValuePair<string, string>(leftEntryId, rightEntryId);
				if (!deletedSyncVersion.Contains(item))
				{
					// The left contact is removed only when its id is in the left id set given to
					// the constructor. The pair is recorded as deleted either way, unless
					// removeRawContact throws.
					if (phoneMetadatas.Contains(leftEntryId))
					{
                        int iTransTime = Environment.TickCount;
						try
						{
							ContactsService.removeRawContact(serviceClient, long.Parse(leftEntryId), stateListener);
                            totalTimeOfDeletingFromPhone += Environment.TickCount - iTransTime;
                            totalCountOfDeletedContactsFromPhone++;
						}
						catch (ServiceClientException e)
						{
							return false;
						}
					}
					syncVersionIndexer.Remove(item);
					deletedSyncVersion.Add(item);
				}
			}
			else
			{
                var syncAddress = new KeyValuePair<string, string>(leftEntryId, rightEntryId);

                int iTransTime = Environment.TickCount;

                totalCountOfGettingFromApp++;
				// Right contacts come from ContactTable under (rightEntryId, false) when IsEnable
				// is set, and from connector.GetContact otherwise. A null result skips all writing
				// but still advances progress.
				PSRawContact rightContact = ContactInformation.IsEnable ? ContactInformation.ContactTable[new KeyValuePair<string, bool>(rightEntryId, false)] as PSRawContact 
					: connector.GetContact(rightEntryId);

			    totalTimeOfGettingFromApp += Environment.TickCount - iTransTime;
				if (rightContact != null)
				{
                    // Stamps the contact with the connector's account name and the account type
                    // before it is written to the left side.
                    rightContact.metadata.sAccountName = connector.AccountName;
                    rightContact.metadata.sAccountType = accountType.Value;
				    if (leftEntryId == null || leftEntryId.Count() == 0)
				    {
                        // add
						try
						{
                            iTransTime = Environment.TickCount;
						    PSRawContact newRawContact = ContactsService.addRawContact(serviceClient, rightContact, stateListener);
                            // once added, the remoteid (of phone) is assigned by the db of phone
							if (newRawContact != null)
							{
                                totalTimeOfAddingToPhone += Environment.TickCount - iTransTime;
                                totalCountOfAddedContactsToPhone++;
								// Here the retired pair is (versionLeftId, right id), because the
								// left id is empty on this path.
								var item = new KeyValuePair<string, string>(versionLeftId, rightEntryId);
								deletedSyncVersion.Add(item);
								syncVersionIndexer.Remove(item);
							    // The new pair uses the lID in the returned contact. Remote
							    // versions are parsed from the right contact's metadata.sSync2 as
							    // a long.
							    var newKey = new KeyValuePair<string, string>(newRawContact.metadata.lID.ToString(), rightEntryId);
						        var syncNode = new SyncControlItem();
						        syncNode.localEntryID = newKey.Key;
							    syncNode.localVersionR = newRawContact.metadata.iVersion.Value;
                                syncNode.localVersionRSpecified = true;
                                syncNode.localVersionW = syncNode.localVersionR;
                                syncNode.localVersionWSpecified = true;
                                syncNode.remoteEntryID = rightEntryId;
							    syncNode.remoteVersionR = long.Parse(rightContact.metadata.sSync2);
							    syncNode.remoteVersionRSpecified = true;
							    syncNode.remoteVersionW = syncNode.remoteVersionR;
							    syncNode.remoteVersionWSpecified = true;
                                syncVersionIndexer.Add(newKey, syncNode);
                                addedSyncVersion.Add(newKey);
							}
						}
						catch (ServiceClientException e)
						{
							return false;
						}
				    }
				    else
					{
                        // update
						try
						{
                            // The existing left id, parsed as a long, goes into the contact's lID
                            // with lIDSpecified set, so the update carries the left contact's id.
                            rightContact.metadata.lID = long.Parse(leftEntryId);
                            rightContact.metadata.lIDSpecified = true;
                            totalCountOfUpdatedContactsToPhone++;
                            iTransTime = Environment.TickCount;
						    // Value is the new local version as a string. When it is null, no
						    // record is refreshed, though the count and time are already added.
						    string newVersion = ContactsService.updateRawContact(serviceClient,
                                                                                 (PimSyncWidget.SyncOptions &
                                                                                  SyncOptionSyncNotes) == 0, rightContact, stateListener).Value;
                            totalTimeOfUpdatingToPhone += Environment.TickCount - iTransTime;
                            if (newVersion != null)
                            {
							    SyncControlItem syncNode = null;
							    if (syncVersionIndexer.TryGetValue(syncAddress, out syncNode))
							    {
								    // Example: newVersion 15 and sSync2 4 leave the record with
								    // local read and write versions 15 and remote read and write
								    // versions 4, and the pair is queued as changed.
								    syncNode.localVersionW = long.Parse(newVersion);
								    syncNode.remoteVersionR = long.Parse(rightContact.metadata.sSync2);
								    syncNode.localVersionR = syncNode.localVersionW;
								    syncNode.remoteVersionW = syncNode.remoteVersionR;

								    changedSyncVersion.Add(syncAddress);
							    }
                            }
						}
						catch (ServiceClientException e)
						{
							return false;
						}


					}
				}
			}
            currentProgress += progressPerContact;
            countOfSyncedContacts++;
            return isRunning;
		}

		/// <summary>
		/// Moves no data: it only counts the conflict and advances progress, so this handler
		/// changes neither side for that contact in this run.
		/// </summary>
		public bool ConflictDetected(string leftEntryId, long leftLastModifiedTime, string rightEntryId, long rightLastModifiedTime, string versionLeftId, string versionRightId, bool isL2RSync)
		{
            currentProgress += progressPerContact;
            totalCountOfConflictedContacts++;
            countOfSyncedContacts++;
            return isRunning;
		}

		/// <summary>
		/// Handles a contact that has no recorded pair. When isLeft is set, it copies a left
		/// contact to the connector; otherwise it copies a right contact into the left store.
		/// Unlike the add paths in UpdateRight and UpdateLeft, no older pair is retired here.
		/// </summary>
		public bool NewEntityFound(string entryId, bool isLeft)
		{
			if (isLeft)
			{
				// The id is parsed before the try, so a non-numeric left id throws FormatException
				// instead of returning false.
				var id = long.Parse(entryId);
				try
				{
                    int iTransTime = Environment.TickCount;
                    totalCountOfGettingFromPhone++;
                    var rawContact = ContactInformation.IsEnable ? ContactInformation.ContactTable[new KeyValuePair<string, bool>(entryId, true)] as PSRawContact : 
						ContactsService.getRawContact(serviceClient, id, true, stateListener);
                    totalTimeOfGettingFromPhone += Environment.TickCount - iTransTime;
					String newVersionId = null;
				    totalCountOfAddedContactsToApp++;
				    iTransTime = Environment.TickCount;

                    long newRemoteVersion = 0;
                    // A positive result means the add succeeded. The new pair (entryId, new right
                    // id) then gets a record whose local versions are the contact's iVersion and
                    // whose remote versions are the returned value.
                    newRemoteVersion = connector.AddContact(rawContact, out newVersionId);

                    if (newRemoteVersion > 0)
                    {
                        totalTimeOfAddingToApp += Environment.TickCount - iTransTime;
						var item = new KeyValuePair<string, string>(entryId, newVersionId);
						var syncNode = new SyncControlItem();
						syncNode.localEntryID = entryId;
                        syncNode.localVersionR = rawContact.metadata.iVersion.Value;
                        syncNode.localVersionRSpecified = true;
                        syncNode.localVersionW = rawContact.metadata.iVersion.Value;
                        syncNode.localVersionWSpecified = true;
                        syncNode.remoteEntryID = newVersionId;
                        syncNode.remoteVersionR = newRemoteVersion;
						syncNode.remoteVersionRSpecified = true;
						syncNode.remoteVersionW = newRemoteVersion;
						syncNode.remoteVersionWSpecified = true;
                        syncVersionIndexer.Add(item, syncNode);
                        addedSyncVersion.Add(item);
                    }
				}
				catch (ServiceClientException e)
				{
					return false;
				}
			}
			else
			{
                totalCountOfGettingFromApp++;

				int iTransTime = Environment.TickCount;
                // Uses the same source rule as UpdateLeft: ContactTable under (entryId, false)
                // when IsEnable is set, otherwise connector.GetContact. A null result skips the
                // add.
                PSRawContact rightContact = ContactInformation.IsEnable ? ContactInformation.ContactTable[new KeyValuePair<string, bool>(entryId, false)] as PSRawContact:
					connector.GetContact(entryId);
                totalTimeOfGettingFromApp += Environment.TickCount - iTransTime;

				if (rightContact != null)
				{
				    rightContact.metadata.sAccountName = connector.AccountName;
				    rightContact.metadata.sAccountType = accountType.Value;
					try
					{
					    totalCountOfAddedContactsToPhone++;
                        iTransTime = Environment.TickCount;
						PSRawContact rawContact = ContactsService.addRawContact(serviceClient, rightContact, stateListener);
					    totalTimeOfAddingToPhone += Environment.TickCount - iTransTime;
					    // As in UpdateLeft, a contact the phone did not add gets no version record.
					    if (rawContact != null)
					    {
					        // The pair is keyed by the lID the left store assigned and by the
					        // original right id. Remote versions are parsed from sSync2.
					        var item = new KeyValuePair<string, string>(rawContact.metadata.lID.ToString(), entryId);
					        var syncNode = new SyncControlItem();
					        syncNode.localEntryID = rawContact.metadata.lID.ToString();
					        syncNode.localVersionR = rawContact.metadata.iVersion.Value;
                            syncNode.localVersionRSpecified = true;
                            syncNode.localVersionW = rawContact.metadata.iVersion.Value;
                            syncNode.localVersionWSpecified = true;
					        syncNode.remoteEntryID = entryId;
					        syncNode.remoteVersionR = long.Parse(rightContact.metadata.sSync2);
					        syncNode.remoteVersionRSpecified = true;
					        syncNode.remoteVersionW = syncNode.remoteVersionR;
					        syncNode.remoteVersionWSpecified = true;
					        syncVersionIndexer.Add(item, syncNode);
					        addedSyncVersion.Add(item);
					    }
                    }
					catch (ServiceClientException e)
					{
						return false;
					}
				}
			}
            currentProgress += progressPerContact;
            countOfSyncedContacts++;
            return isRunning;
		}

		/// <summary>
		/// Always fetches live from the service, bypassing ContactTable, and lets any
		/// ServiceClientException or parse failure reach the caller.
		/// </summary>
		public PSRawContact GetContactFromDevice(string entryId)
		{
			return ContactsService.getRawContact(serviceClient, long.Parse(entryId), true, stateListener);
		}
	}
}
