/*
 * Bridges the default Outlook contacts folder and the PSRawContact record model through Outlook's
 * COM interop. Init starts an Outlook application object and opens its MAPI namespace. Connect
 * loads every ContactItem from the default contacts folder into a cache keyed by EntryID.
 * GetContact, GetContactDataSet, UpdateContact and DeleteContact all work against that cache, so
 * Connect must run before them. Reading goes through CreateRawContact, which maps Outlook fields
 * to typed PS records, and writing goes through UpdateContactImpl and its Process helpers, which
 * map the same type codes back onto the same Outlook fields.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Outlook;
using System.Security.Principal;

using DesktopClientLib.Services;

#endregion

namespace DeviceSync.PimSync
{
    /// <summary>
    /// Holds one Outlook application, its namespace and the contact cache, so a single instance is
    /// meant to run Init or Connect once and then serve reads and writes against that cache.
    /// </summary>
    public class OutlookConnector : IDisposable, IConnector
    {
        /// <summary>
        /// Unix epoch in UTC, the base for every modification time this class returns or stores.
        /// </summary>
        private static DateTime utc1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Created lazily by Init. Dispose sets it to null, which makes the next Init create a new
        /// application object.
        /// </summary>
        private Application objOutlook;
        private NameSpace objNamespace;
        /// <summary>
        /// Cache filled by Connect, mapping each EntryID to its live ContactItem. It stays null
        /// until Connect succeeds, and contacts made by AddContact are not added to it.
        /// </summary>
        private Dictionary<string, ContactItem> contactItems;

        public OutlookConnector()
        {
            this.objOutlook = null;
            this.objNamespace = null;
            this.contactItems = null;
        }

        /// <summary>
        /// The logger is not kept; the only logging in this class goes through Trace in Connect.
        /// </summary>
        public void SetLogger(IConnectorLogger logger)
        {
        }

        /// <summary>
        /// Converts a time to UTC first, so local times from Outlook compare on one scale. For
        /// example, 1970-01-02 00:00 UTC gives 86,400,000, and any time before the epoch gives a
        /// negative value.
        /// </summary>
        private static long ToTimeInMillis(DateTime datetime)
        {
            return (long)(datetime.ToUniversalTime() - utc1970).TotalMilliseconds;
        }

        public string FriendlyName
        {
            get { return "microsoft_outlook"; }
        }

        public string AccountName
        {
            get { return "Outlook Contacts (" + WindowsIdentity.GetCurrent().Name.ToString() + ")"; }
        }

        public string AccountType
        {
            get { return "com.nero.renrotec"; }
        }

        /// <summary>
        /// Creates the application and namespace only when one of them is missing, so repeated
        /// calls reuse the same Outlook session. Returns true only when both exist afterwards.
        /// </summary>
        public bool Init()
        {
            if (null == objOutlook || null == objNamespace)
            {
                // Creating the interop class starts or attaches to Outlook through COM, and it can
                // throw a COMException when Outlook is not available.
                objOutlook = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                if (null != objOutlook)
                {
                    objNamespace = objOutlook.GetNamespace("MAPI");
                }
            }
            // Checks again after the attempt, because GetNamespace may not have produced a
            // namespace.
            if (null == objOutlook || null == objNamespace)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the cache from scratch on every call, so a later Connect replaces earlier
        /// ContactItem references with fresh ones. Returns false when Init fails, when the folder
        /// has no Items collection, or when any COM call throws.
        /// </summary>
        public bool Connect()
        {
            try {
                // Init Outlook
                if (false == Init()) {
                    return false;
                }

                // Get contacts.
                MAPIFolder mapiFolder = objNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
                // A missing Items collection counts as failure, and the cache is left as it was.
                if (null == mapiFolder.Items)
                {
                    return false;
                }

                // Cache them
                contactItems = new Dictionary<string, ContactItem>();
                // The folder may hold items other than contacts; the as-cast skips them.
                // Dictionary.Add throws on a duplicate EntryID, and that ArgumentException is
                // traced and rethrown by the handler below.
                foreach (var contact in mapiFolder.Items)
                {
                    var item = contact as ContactItem;
                    if (item != null)
                    {
                        contactItems.Add(item.EntryID, item);
                    }
                }
                return true;
            }
            catch (System.Exception e) {
                // COM failures count as "Outlook not usable" and return false. Any other exception
                // is traced and rethrown unchanged.
                if (e is System.Runtime.InteropServices.COMException) {
                    return false;
                } else {
                    Trace.TraceInformation(e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Only checks that Outlook starts and has a default contacts folder. It does not touch or
        /// fill the cache, so it does not replace Connect.
        /// </summary>
        public bool TestAvailability()
        {
            // Init Outlook
            if (false == Init())
            {
                return false;
            }

            if (null != objNamespace)
            {
                // Get contacts.
                MAPIFolder mapiFolder = objNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
                if (null == mapiFolder)
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Standard dispose pattern. There is no finalizer here, so SuppressFinalize has nothing to
        /// cancel, and disposing only drops the application reference.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the application reference is cleared. The namespace and the cache stay assigned, so
        /// the next Init sees a null objOutlook and creates a new application object.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                if (null != objOutlook)
                {
                    objOutlook = null;
                }
            }
        }
 
        // Phone
        private static bool IsEmptyString(string sText)
        {
            // Null and "" are both treated as absent. Whitespace-only text counts as present.
            return null == sText || sText.Length == 0;
        }

        /// <summary>
        /// Returns null for an absent number, so callers add a phone only when Outlook has one. The
        /// record's own ID is marked unspecified because the record comes from Outlook and has no
        /// ID yet.
        /// </summary>
        private static PSPhone CreatePhone(string sPhoneNumber, int phoneType, bool primary)
        {
            if (IsEmptyString(sPhoneNumber))
            {
                return null;
            }
            
            PSPhone newPhone =
                new PSPhone
                {
                    _IDSpecified = false,
                    iType = phoneType,
                    iTypeSpecified = true,
                    sNumber = sPhoneNumber,
                    iIsPrimary = primary ? 1 : 0,
                    iIsPrimarySpecified = true
                };
            return newPhone;
        }

        private static PSStructuredPostal CreateAddress(string country,
                                                        string region,
                                                        string city,
                                                        string street,
                                                        string postcode, 
                                                        string postoffbox,
                                                        string fullAddress,
                                                        int type)
        {
            // An address is produced if any one of its seven parts, including the full formatted
            // text, is non-empty. The remaining parts are copied as they are, null or empty.
            if (!IsEmptyString(country)
                || !IsEmptyString(region)
                || !IsEmptyString(city)
                || !IsEmptyString(street)
                || !IsEmptyString(postcode)
                || !IsEmptyString(postoffbox)
                || !IsEmptyString(fullAddress))
            {

                PSStructuredPostal newAddress =
                    new PSStructuredPostal()
                    {
                        iType = type,
                        iTypeSpecified = true,
                        sCity = city,
                        sCountry = country,
                        sPostCode = postcode,
                        sPoBox = postoffbox,
                        sRegion = region,
                        sStreet = street,
                        sFormattedAddress = fullAddress
                    };
                return newAddress;
            }
            return null;
        }

        /// <summary>
        /// Returns null for an empty URL, so only filled website fields become records.
        /// </summary>
        private static PSWebsite CreateWebsite(string sUrl, int iType)
        {
            if (IsEmptyString(sUrl))
            {
                return null;
            }
            PSWebsite newWebsite = 
                new PSWebsite()
                {
                    sUrl = sUrl,
                    iType = iType,
                    iTypeSpecified = true
                };
            return newWebsite;
        }

        private static PSEvent CreateEvent(DateTime dateTime, int iType)
        {
            // DateTime.MinValue counts as "no date". ProcessEvents clears dates by writing the
            // same value, so a cleared date is not turned back into an event here.
            if (dateTime.Equals(DateTime.MinValue))
            {
                return null;
            }
            
            // The date is stored as text in the current culture's short date pattern.
            // ProcessEvents parses it back with the same culture, so both sides must run under
            // matching culture settings for the round trip to hold.
            PSEvent newEvent = 
                new PSEvent()
                {
                    iTypeSpecified = true,
                    iType = iType,
                    sStartDate = dateTime.ToShortDateString()
                };
            return newEvent;
        }

        /// <summary>
        /// Every email gets the same type value 0. Only the label tells the three Outlook slots
        /// apart.
        /// </summary>
        private static PSEmail CreateEmail(string sData, string sLabel)
        {
            if (IsEmptyString(sData))
            {
                return null;
            }

            PSEmail newEmail = 
                new PSEmail()
                {
                    iEmailType = 0,
                    iEmailTypeSpecified = true,
                    sLabel = sLabel,
                    sEmailAddr = sData
                };
            return newEmail;
        }

        /// <summary>
        /// Reads the live folder rather than the cache, so it can differ from the number of cached
        /// contacts. It counts every item in the folder, while Connect keeps only ContactItem
        /// objects. Returns 0 before Init has run.
        /// </summary>
        public int CountOfContacts
        {
            get
            {
                if (null == objNamespace)
                {
                    return 0;
                }

                MAPIFolder outlookContacts =
                    objNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
                if (null == outlookContacts)
                {
                    return 0;
                }

                Items items = outlookContacts.Items;
                if (null != items)
                {
                    return items.Count;
                }
                return 0;
            }
        }


        /// <summary>
        /// Converts one Outlook contact into a PSRawContact by reading each field group in turn.
        /// Each group is collected into a list and attached only when the list is non-empty, so a
        /// contact without phones leaves phones unassigned rather than set to an empty array. Any
        /// exception while reading fields is rethrown to the caller.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        private PSRawContact CreateRawContact(ContactItem foundContact)
        {
            // Metadata is filled before the field mapping, so it holds the EntryID and
            // modification time even for contacts with no other data.
            var sourceContact = new PSRawContact();
            sourceContact.metadata = new PSRawContactMetaData();
            InitMetaData(foundContact, sourceContact.metadata);

            var phoneList = new List<PSPhone>();
            var websiteList = new List<PSWebsite>();
            var structuralPostalList = new List<PSStructuredPostal>();
            var eventList = new List<PSEvent>();
            var imsList = new List<PSIm>();
            var emailList = new List<PSEmail>();
            // Anniversary and birthday use event types 1 and 3. ProcessEvents maps the same two
            // codes back onto the same fields.
            try
            {
                // process the anniversary
                PSEvent newEvent = CreateEvent(foundContact.Anniversary, 1);
                if (null != newEvent)
                {
                    eventList.Add(newEvent);
                }

                newEvent = CreateEvent(foundContact.Birthday, 3);
                if (null != newEvent)
                {
                    eventList.Add(newEvent);
                }

                //process the phones

                // business phone
                PSPhone newPhone = CreatePhone(foundContact.BusinessTelephoneNumber, 3, false);
                // Each Outlook phone field has a fixed type code. ProcessPhones reverses the
                // mapping, and every phone is marked not primary.
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }
                // business phone 2
                newPhone = CreatePhone(foundContact.Business2TelephoneNumber, 3, false);
                // The second business number shares type 3 with the first. On the way back,
                // ProcessPhones fills BusinessTelephoneNumber first and Business2TelephoneNumber
                // second.
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // assistant phone
                newPhone = CreatePhone(foundContact.AssistantTelephoneNumber, 19, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // business fax
                newPhone = CreatePhone(foundContact.BusinessFaxNumber, 4, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                //mobile
                newPhone = CreatePhone(foundContact.MobileTelephoneNumber, 2, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // callback phone
                newPhone = CreatePhone(foundContact.CallbackTelephoneNumber, 8, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // car phone
                newPhone = CreatePhone(foundContact.CarTelephoneNumber, 9, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // company main phone 
                newPhone = CreatePhone(foundContact.CompanyMainTelephoneNumber, 10, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }
                
                // home phones
                newPhone = CreatePhone(foundContact.HomeTelephoneNumber, 1, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // Both home numbers share type 1 and return through the same first-slot, then
                // second-slot order as the business numbers.
                newPhone = CreatePhone(foundContact.Home2TelephoneNumber, 1, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // home fax
                newPhone = CreatePhone(foundContact.HomeFaxNumber, 5, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // other phone
                newPhone = CreatePhone(foundContact.OtherTelephoneNumber, 7, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // other fax
                newPhone = CreatePhone(foundContact.OtherFaxNumber, 13, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // pager
                newPhone = CreatePhone(foundContact.PagerNumber, 6, false);
                if (null != newPhone )
                {
                    phoneList.Add( newPhone );
                }

                // process the addresses
                PSStructuredPostal newAddress = 
                    CreateAddress(
                        foundContact.BusinessAddressCountry, 
                        foundContact.BusinessAddressState,
                        foundContact.BusinessAddressCity,
                        foundContact.BusinessAddressStreet,
                        foundContact.BusinessAddressPostalCode,
                        foundContact.BusinessAddressPostOfficeBox,
                        foundContact.BusinessAddress,
                        2);
                // Business, home and other addresses use types 2, 1 and 3. ProcessAddresses reads
                // the same codes, and also sends records without a type to Other.
                if (null != newAddress)
                {
                    structuralPostalList.Add( newAddress );
                }

                newAddress = 
                    CreateAddress(
                        foundContact.HomeAddressCountry, 
                        foundContact.HomeAddressState,
                        foundContact.HomeAddressCity,
                        foundContact.HomeAddressStreet,
                        foundContact.HomeAddressPostalCode,
                        foundContact.HomeAddressPostOfficeBox,
                        foundContact.HomeAddress, 
                        1);
                if (null != newAddress)
                {
                    structuralPostalList.Add(newAddress);
                }

                newAddress = 
                    CreateAddress(
                        foundContact.OtherAddressCountry, 
                        foundContact.OtherAddressState,
                        foundContact.OtherAddressCity,
                        foundContact.OtherAddressStreet,
                        foundContact.OtherAddressPostalCode,
                        foundContact.OtherAddressPostOfficeBox,
                        foundContact.OtherAddress,
                        3);
                if (null != newAddress)
                {
                    structuralPostalList.Add(newAddress);
                }

                // process the websites
                PSWebsite newWebsite = 
                    CreateWebsite(
                        foundContact.BusinessHomePage,
                        5);
                // Business, personal and FTP sites use types 5, 4 and 6, which ProcessWebsites
                // maps back to the same fields.
                if (null != newWebsite)
                {
                    websiteList.Add( newWebsite );
                }

                newWebsite = 
                    CreateWebsite(
                        foundContact.PersonalHomePage,
                        4);
                if (null != newWebsite)
                {
                    websiteList.Add( newWebsite );
                }

                newWebsite = 
                    CreateWebsite(
                        foundContact.FTPSite,
                        6);
                if (null != newWebsite)
                {
                    websiteList.Add( newWebsite );
                }

                // process the organizations
                if (!IsEmptyString(foundContact.CompanyName) 
                    || !IsEmptyString(foundContact.Department)
                    || !IsEmptyString(foundContact.OfficeLocation)
                    || !IsEmptyString(foundContact.JobTitle))
                {
                    // A single organization record of type 1 is built when any of the four work
                    // fields is set. ProcessCompanies reads only type 1 entries.
                    var newOrg = new PSOrganization
                                     {
                                         iType = 1,
                                         iTypeSpecified = true,
                                         sCompany = foundContact.CompanyName,
                                         sDepartment = foundContact.Department,
                                         sTitle = foundContact.JobTitle,
                                         sOfficeLocation = foundContact.OfficeLocation
                                     };
                    // Only this one organization is ever produced for a contact.
                    sourceContact.organizations = new [] {newOrg};
                }
                
                // add the nickname
                if (!IsEmptyString(foundContact.NickName))
                {
                    // The nickname's type has no matching Specified flag set here, unlike the
                    // other records in this method.
                    var newName = new PSNickname();
                    newName.iType = 1;
                    newName.sName = foundContact.NickName;
                    sourceContact.nickname = newName;
                }

                // the structured name
                if (!IsEmptyString(foundContact.FirstName) 
                    || !IsEmptyString(foundContact.LastName)
                    || !IsEmptyString(foundContact.MiddleName)
                    || !IsEmptyString(foundContact.FullName)
                    || !IsEmptyString(foundContact.Suffix)   
                    || !IsEmptyString(foundContact.Title))
                {
                    // Outlook's Title becomes the prefix and FullName becomes the display name.
                    // UpdateContactImpl writes them back the same way.
                    sourceContact.structuredName =
                        new PSStructuredName
                            {
                                sDisplayName = foundContact.FullName,
                                sFamilyName = foundContact.LastName,
                                sMiddleName = foundContact.MiddleName,
                                sGivenName = foundContact.FirstName,
                                sSuffix = foundContact.Suffix,
                                sPrefix = foundContact.Title
                            };
                }

                // instant messanger address
                if ( !IsEmptyString( foundContact.IMAddress ) )
                {
                    // Type and protocol are both fixed at 1. ProcessIMs accepts only protocol 1,
                    // so this address round-trips.
                    PSIm newIm = new PSIm();
                    newIm.iType = 1;
                    newIm.iTypeSpecified  = true;
                    newIm.iProtocol = 1;
                    newIm.iProtocolSpecified  = true;
                    newIm.sData = foundContact.IMAddress;
                    imsList.Add( newIm );
                }

                // emails
                PSEmail newEmail = CreateEmail(foundContact.Email1Address, "e-mail1");
                // Labels e-mail1 to e-mail3 follow slot order. On write, ProcessEmails stores the
                // label as the slot's display name.
                if ( null != newEmail )
                {
                    emailList.Add( newEmail );
                }
                newEmail = CreateEmail(foundContact.Email2Address, "e-mail2");
                if ( null != newEmail )
                {
                    emailList.Add( newEmail );
                }         
                newEmail = CreateEmail(foundContact.Email3Address, "e-mail3");
                if ( null != newEmail )
                {
                    emailList.Add( newEmail );
                }

                // picture
                if (foundContact.HasPicture && 
                    null != foundContact.Attachments && 
                    foundContact.Attachments.Count > 0)
                {
                    // The picture is stored as an attachment, so the bytes are reached either
                    // through its path on disk or through a temporary copy.
                    string picturePath = null;
                    IEnumerator enumerator = foundContact.Attachments.GetEnumerator();
                    // Outlook keeps the contact's picture in the attachment named ContactPicture.jpg;
                    // other attachments are documents.
                    Attachment picture = null;
                    // Stops at the first case-insensitive filename match and ignores every other
                    // attachment.
                    while (null == picture && enumerator.MoveNext())
                    {
                        Attachment attachment = (Attachment) enumerator.Current;
                        if (string.Equals(attachment.FileName, "ContactPicture.jpg", StringComparison.OrdinalIgnoreCase))
                        {
                            picture = attachment;
                        }
                    }
                    // A by-reference attachment is read directly from its path. A by-value
                    // attachment must first be saved to disk, and any other attachment type gives
                    // no path, so no photo is read.
                    if (null != picture && picture.Type == OlAttachmentType.olByReference)
                    {
                        picturePath = picture.PathName;
                    }
                    else if (null != picture && picture.Type == OlAttachmentType.olByValue)
                    {
                        // GetTempFileName creates the file. SaveAsFile then writes the picture
                        // into it before it is read back, and the file is deleted after that.
                        picturePath = Path.GetTempFileName();
                        // The temporary file name is created by GetTempFileName just above;
                        // SaveAsFile overwrites it with the picture.
                        picture.SaveAsFile(picturePath);
                    }
                    if (!IsEmptyString(picturePath))
                    {
                        // The whole file is read into memory in one buffer sized from the stream
                        // length.
                        FileStream pictureFileStream = new FileStream(picturePath, FileMode.Open, FileAccess.Read);
                        if ( null != pictureFileStream )
                        {
                            Byte[] pictureBytes = new Byte[pictureFileStream.Length];
                            pictureFileStream.Read(pictureBytes, 0, pictureBytes.Length);
                            pictureFileStream.Close();
                            // Only the temporary copy is deleted. A by-reference picture's own
                            // file stays in place.
                            if (picture.Type == OlAttachmentType.olByValue)
                            {
                                File.Delete(picturePath);
                            }
                            if (null != pictureBytes)
                            {
                                sourceContact.photo = new PSPhoto();
                                sourceContact.photo.bytePhoto = pictureBytes;
                            }
                        }
                    }
                }

                // Arrays are assigned only for non-empty groups, so each missing group stays
                // unassigned on the record.
                if (phoneList.Count > 0)
                {
                    sourceContact.phones = phoneList.ToArray();
                }

                if (websiteList.Count > 0)
                {
                    sourceContact.websites = websiteList.ToArray();
                }

                if (structuralPostalList.Count > 0)
                {
                    sourceContact.structuredPostals = structuralPostalList.ToArray();
                }

                if (eventList.Count > 0)
                {
                    sourceContact.events = eventList.ToArray();
                }

                if ( imsList.Count > 0 )
                {
                    sourceContact.ims = imsList.ToArray();
                }

                if (emailList.Count > 0)
                {
                    sourceContact.emails = emailList.ToArray();
                }
            }
            catch (System.Exception)
            {
                // Nulling the local has no effect outside this method. The exception still reaches
                // the caller.
                sourceContact = null;
                throw;
            }
            return sourceContact;
        }

        /// <summary>
        /// Reads from the cache built by Connect, so Connect must have run first. An unknown
        /// EntryID returns null, and a hit is converted on every call rather than cached.
        /// </summary>
        public PSRawContact GetContact(string entryId) {
            ContactItem contact;
            if (contactItems.TryGetValue(entryId, out contact)) {
                return CreateRawContact(contact);
            }
            return null;
        }

        /// <summary>
        /// sSync1 holds the EntryID, which links the record back to the Outlook item. sSync2 holds
        /// the modification time in epoch milliseconds as text. Every record is marked as not
        /// deleted.
        /// </summary>
        private void InitMetaData(ContactItem foundContact, PSRawContactMetaData metadata) {
            metadata.sAccountType = AccountType;
            metadata.sAccountName = AccountName;
            metadata.iDeletedSpecified = true;
            metadata.iDeleted = 0;
            metadata.sSync1 = foundContact.EntryID;
            // Example: an item last modified at 1970-01-01 00:00:01 UTC gives the text "1000".
            metadata.sSync2 = ToTimeInMillis(foundContact.LastModificationTime).ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
        }

        /// <summary>
        /// Builds a record with metadata only, enough to compare EntryIDs and modification times
        /// without reading any fields.
        /// </summary>
        private PSRawContact CreateRawContactMetadata(ContactItem foundContact) {
            var sourceContact = new PSRawContact();
            sourceContact.metadata = new PSRawContactMetaData();
            InitMetaData(foundContact, sourceContact.metadata);
            return sourceContact;
        }

        #region IConnector Members

        /// <summary>
        /// Walks the cache from Connect and returns one record per cached contact, either full or
        /// metadata only. It returns an empty list when Connect has not filled the cache.
        /// </summary>
        public ICollection<PSRawContact> GetContactDataSet(IContactProcessorCallback callback, bool isMetadataOnly)
        {
            var Fields = new List<PSRawContact>();
            if (null == contactItems)
            {
                return Fields;
            }

            foreach (var kv in contactItems)
            {
                var foundContact = kv.Value;
                if (null != foundContact)
                {
                    // Full conversion can throw from inside CreateRawContact. That exception ends
                    // the whole call, and the list built so far is lost.
                    var rawContact = isMetadataOnly ? CreateRawContactMetadata(foundContact) : CreateRawContact(foundContact);
                    if (null != rawContact)
                    {
                        Fields.Add(rawContact);
                    }

                    // The callback sees each record right after it is added. Returning false stops
                    // the walk, but the current record has already been added to the result.
                    if (null != callback) {
                        var next = callback.OnNewContact(rawContact);
                        if (!next) break;
                    }
                }
            }
            
            return Fields;
        }
        
        /// <summary>
        /// Returns the contact's new modification time in epoch milliseconds, or 0 when the EntryID
        /// is not cached or the update fails. When isFully is true, the mapped fields are cleared
        /// first, so fields missing from the record end up empty. Otherwise, only the fields the
        /// record carries are written.
        /// </summary>
        public long UpdateContact(PSRawContact rawContact, string entryId, bool isFully)
        {
            ContactItem contact;
            // Uses the cache from Connect, so a contact added after the last Connect is not found
            // here.
            if (!contactItems.TryGetValue(entryId, out contact))
            {
                return 0;
            }

            // process more fields
            if (false == UpdateContactImpl(rawContact, contact, isFully))
            {
                // When this returns false, Save is skipped. Fields already written stay changed on
                // the in-memory item but are not saved.
                return 0;
            }

            // update the contact
            contact.Save();

            // return the new modification time of this contact
            long newModificationTime = ToTimeInMillis(contact.LastModificationTime);
            // Read after Save, so the value reflects the save just made and can be stored as the
            // record's new sSync2.
            return newModificationTime;
        }

        /// <summary>
        /// Creates and saves a new Outlook contact with every field written, as in a full update.
        /// It returns its modification time and sets entryId, or returns 0 with entryId still null
        /// when no application exists or the update fails.
        /// </summary>
        public long AddContact(PSRawContact rawContact, out string entryId)
        {
            entryId = null;
            // Only checks for an application object, so Init must have succeeded before this call.
            if (null == objOutlook)
            {
                return 0;
            }

            // create new contact item
            var newContact = objOutlook.CreateItem(OlItemType.olContactItem) as ContactItem;

            // process more fields
            if (false == UpdateContactImpl(rawContact, newContact, true))
            {
                // An unsaved new item is left behind on failure, and entryId stays null.
                return 0;
            }

            // save the contact
            newContact.Save();

            // The EntryID is read after Save. The item is not added to the contact cache, so
            // UpdateContact and DeleteContact will not find it until Connect runs again.
            entryId = newContact.EntryID;

            // return the modification time of this contact
            return ToTimeInMillis(newContact.LastModificationTime);
        }

        /// <summary>
        /// Writes phones into Outlook's fixed phone fields by type code, the reverse of the mapping
        /// in CreateRawContact. Phones without a type, or with an unlisted code, are dropped.
        /// </summary>
        private static void ProcessPhones(PSRawContact sourceContact, ContactItem destContact, bool bFully)
        {
            // A full update empties every phone field first. This also lets the null checks for
            // types 3 and 1 below see free slots.
            if ( bFully )
            {
                destContact.BusinessTelephoneNumber = null;
                destContact.Business2TelephoneNumber = null;
                destContact.AssistantTelephoneNumber = null;
                destContact.BusinessFaxNumber = null;
                destContact.MobileTelephoneNumber = null;
                destContact.CallbackTelephoneNumber = null;
                destContact.CarTelephoneNumber = null;
                destContact.CompanyMainTelephoneNumber = null;
                destContact.Home2TelephoneNumber = null;
                destContact.HomeTelephoneNumber = null;
                destContact.HomeFaxNumber = null;
                destContact.OtherTelephoneNumber = null;
                destContact.OtherFaxNumber = null;
                destContact.PagerNumber = null;
            }

            // Later phones of a type with a single field overwrite earlier ones, so only the last
            // one survives.
            if (null != sourceContact.phones) // now the phones
            {
                foreach (PSPhone phone in sourceContact.phones)
                {
                    if (phone.iTypeSpecified)
                    {
                        switch (phone.iType)
                        {
                            case 3:
                                // Type 3 fills the first business field, then the second. If both
                                // already hold a number, as can happen in a partial update, the
                                // phone is not written.
                                if ( null == destContact.BusinessTelephoneNumber)
                                {
                                    destContact.BusinessTelephoneNumber = phone.sNumber;
                                }
                                else if ( null == destContact.Business2TelephoneNumber )
                                {
                                    destContact.Business2TelephoneNumber = phone.sNumber;
                                }
                                break;
                            case 19:
                                destContact.AssistantTelephoneNumber = phone.sNumber;
                                break;
                            case 4:
                                destContact.BusinessFaxNumber = phone.sNumber;
                                break;
                            case 2:
                                destContact.MobileTelephoneNumber = phone.sNumber;
                                break;
                            case 8:
                                destContact.CallbackTelephoneNumber = phone.sNumber;
                                break;
                            case 9:
                                destContact.CarTelephoneNumber = phone.sNumber;
                                break;
                            case 10:
                                destContact.CompanyMainTelephoneNumber = phone.sNumber;
                                break;
                            case 1:
                                // Type 1 follows the same first-slot, then second-slot rule with
                                // the two home fields.
                                if ( null == destContact.HomeTelephoneNumber)
                                {
                                    destContact.HomeTelephoneNumber = phone.sNumber;
                                }
                                else if ( null == destContact.Home2TelephoneNumber )
                                {
                                    destContact.Home2TelephoneNumber = phone.sNumber;
                                }                                
                                break;
                            case 5:
                                destContact.HomeFaxNumber = phone.sNumber;
                                break;
                            case 7:
                                destContact.OtherTelephoneNumber = phone.sNumber;
                                break;
                            case 13:
                                destContact.OtherFaxNumber = phone.sNumber;
                                break;
                            case 6:
                                destContact.PagerNumber = phone.sNumber;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears both dates with DateTime.MinValue on a full update. Typed events 1 and 3 then set
        /// the anniversary and the birthday, and other event types are ignored.
        /// </summary>
        private static void ProcessEvents(PSRawContact sourceContact, ContactItem destContact, bool bFully)
        {
            if (bFully)
            {
                destContact.Anniversary = DateTime.MinValue;
                destContact.Birthday = DateTime.MinValue;
            }

            if (null != sourceContact.events)
            {
                foreach (PSEvent nextEvent in sourceContact.events)
                {
                    if (nextEvent.iTypeSpecified)
                    {
                        switch (nextEvent.iType)
                        {
                            // Parsing uses the current culture, matching how CreateEvent wrote the
                            // text. DateTime.Parse throws a FormatException on text it cannot
                            // read, and that exception is not caught here.
                            case 1:
                                destContact.Anniversary = DateTime.Parse(nextEvent.sStartDate, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                                break;
                            case 3:
                                destContact.Birthday = DateTime.Parse(nextEvent.sStartDate, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each address record into one of three Outlook address groups. A full update first
        /// clears all 21 address fields.
        /// </summary>
        private static void ProcessAddresses(PSRawContact sourceContact, ContactItem destContact, bool isFully)
        {
            if (isFully )
            {
                // Other
                destContact.OtherAddress = null;
                destContact.OtherAddressCountry = null;
                destContact.OtherAddressState = null;
                destContact.OtherAddressCity = null;
                destContact.OtherAddressStreet = null;
                destContact.OtherAddressPostalCode = null;
                destContact.OtherAddressPostOfficeBox = null;

                // Work
                destContact.BusinessAddress = null;
                destContact.BusinessAddressCountry = null;
                destContact.BusinessAddressState = null;
                destContact.BusinessAddressCity = null;
                destContact.BusinessAddressStreet = null;
                destContact.BusinessAddressPostalCode = null;
                destContact.BusinessAddressPostOfficeBox = null;

                // Home
                destContact.HomeAddress = null;
                destContact.HomeAddressCountry = null;
                destContact.HomeAddressState = null;
                destContact.HomeAddressCity = null;
                destContact.HomeAddressStreet = null;
                destContact.HomeAddressPostalCode = null;
                destContact.HomeAddressPostOfficeBox = null;
            }

            if (null != sourceContact.structuredPostals)
            {
                foreach (PSStructuredPostal postal in sourceContact.structuredPostals)
                {
                    // Records without a type are treated as Other, the same as type 3. A later
                    // record for the same group overwrites the earlier one field by field,
                    // including with nulls.
                    if (!postal.iTypeSpecified || postal.iType == 3)
                    {
                        destContact.OtherAddress = postal.sFormattedAddress;
                        destContact.OtherAddressCountry = postal.sCountry;
                        destContact.OtherAddressState = postal.sRegion;
                        destContact.OtherAddressCity = postal.sCity;
                        destContact.OtherAddressStreet = postal.sStreet;
                        destContact.OtherAddressPostalCode = postal.sPostCode;
                        destContact.OtherAddressPostOfficeBox = postal.sPoBox;
                    }
                    else
                        switch (postal.iType)
                        {
                            // Types 2 and 1 go to business and home. Any other code is ignored.
                            case 2:
                                destContact.BusinessAddress = postal.sFormattedAddress;
                                destContact.BusinessAddressCountry = postal.sCountry;
                                destContact.BusinessAddressState = postal.sRegion;
                                destContact.BusinessAddressCity = postal.sCity;
                                destContact.BusinessAddressStreet = postal.sStreet;
                                destContact.BusinessAddressPostalCode = postal.sPostCode;
                                destContact.BusinessAddressPostOfficeBox = postal.sPoBox;
                                break;
                            case 1:
                                destContact.HomeAddress = postal.sFormattedAddress;
                                destContact.HomeAddressCountry = postal.sCountry;
                                destContact.HomeAddressState = postal.sRegion;
                                destContact.HomeAddressCity = postal.sCity;
                                destContact.HomeAddressStreet = postal.sStreet;
                                destContact.HomeAddressPostalCode = postal.sPostCode;
                                destContact.HomeAddressPostOfficeBox = postal.sPoBox;
                                break;
                        }
                }
            }
        }

        /// <summary>
        /// Maps website types 4, 5 and 6 onto the personal, business and FTP fields. Untyped
        /// records and other codes are skipped.
        /// </summary>
        private static void ProcessWebsites(PSRawContact sourceContact, ContactItem destContact, bool bFully)
        {
            if (bFully)
            {
                destContact.PersonalHomePage = null;
                destContact.BusinessHomePage = null;
                destContact.FTPSite = null;
            }

            if (null != sourceContact.websites)
            {
                foreach (PSWebsite website in sourceContact.websites)
                {
                    if (website.iTypeSpecified)
                    {
                        switch (website.iType)
                        {
                            case 4:
                                destContact.PersonalHomePage = website.sUrl;
                                break;
                            case 5:
                                destContact.BusinessHomePage = website.sUrl;
                                break;
                            case 6:
                                destContact.FTPSite = website.sUrl;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Outlook holds one set of work fields, so only the first organization with type 1 is
        /// written. All four fields are replaced together, even when some of them are null.
        /// </summary>
        private static void ProcessCompanies(PSRawContact sourceContact, ContactItem destContact, bool bFully)
        {
            if (bFully)
            {
                destContact.CompanyName = null;
                destContact.Department = null;
                destContact.JobTitle = null;
                destContact.OfficeLocation = null;
            }

            if (null != sourceContact.organizations)
            {
                foreach (PSOrganization organization in sourceContact.organizations)
                {
                    // Records without a type, or with another type, are skipped. If none match,
                    // the work fields keep their current values, or stay empty after a full clear.
                    if (organization.iTypeSpecified               &&
                         organization.iType == 1 )
                    {
                        destContact.CompanyName = organization.sCompany;
                        destContact.Department = organization.sDepartment;
                        destContact.JobTitle = organization.sTitle;
                        destContact.OfficeLocation = organization.sOfficeLocation;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Outlook holds a single IM address, taken from the first record with protocol 1. The
        /// record's type is not checked.
        /// </summary>
        private static void ProcessIMs(PSRawContact sourceContact, ContactItem destContact, bool bFully)
        {
            if (bFully)
            {
                destContact.IMAddress = null;
            }

            if (null != sourceContact.ims)
            {
                foreach (PSIm im in sourceContact.ims)
                {
                    if (im.iProtocolSpecified &&
                         im.iProtocol == 1)
                    {
                        destContact.IMAddress = im.sData;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Puts incoming emails into Outlook's three email slots without duplicating addresses that
        /// are already present. A full update clears the three addresses first, so every slot
        /// starts free.
        /// </summary>
        private static void ProcessEmails(PSRawContact sourceContact, ContactItem destContact, bool bFully)
        {
            if (bFully)
            {
                destContact.Email1Address = null;
                destContact.Email2Address = null;
                destContact.Email3Address = null;
            }

            if (null != sourceContact.emails)
            {
                // emails lists the free slot indexes in order. emailsMap maps each address already
                // present to its slot.
                List<int> emails = new List<int>();
                // Example: if Email1 holds a@x and the others are empty, the free slots are [1,
                // 2]. Incoming a@x, b@x, c@x then skip a@x and put b@x in slot 1 and c@x in slot
                // 2.
                Dictionary<string, int> emailsMap = new Dictionary<string, int>();
                if (null == destContact.Email1Address)
                {
                    emails.Add(0);
                }
                else
                {
                    emailsMap.Add(destContact.Email1Address, 0);
                }

                if (null == destContact.Email2Address)
                {
                    emails.Add(1);
                }
                else
                {
                    emailsMap[destContact.Email2Address] = 1;
                }

                if (null == destContact.Email3Address)
                {
                    emails.Add(2);
                }
                else
                {
                    emailsMap[destContact.Email3Address] = 2;
                }
                // Filled slots are never overwritten in a partial update. Once the free list is
                // empty, the remaining incoming emails are dropped.
                foreach (PSEmail email in sourceContact.emails)
                {
                    if (emails.Count() == 0)
                    {
                        // Nothing to do, every place is taken.
                        break; 
                    }
                    // The map is not updated as slots are filled, so an address that repeats in
                    // the incoming list can take a second slot.
                    if (!emailsMap.ContainsKey(email.sEmailAddr))
                    {
                        // Always takes the lowest free slot, which keeps the incoming order across
                        // slots 1 to 3.
                        int entryIndex = emails.ElementAt(0);
                        emails.RemoveAt(0);
                        switch (entryIndex)
                        {
                            case 0:
                                destContact.Email1Address = email.sEmailAddr;
                                destContact.Email1DisplayName = email.sLabel;
                                break;
                            case 1:
                                destContact.Email2Address = email.sEmailAddr;
                                destContact.Email2DisplayName = email.sLabel;
                                break;
                            case 2:
                                destContact.Email3Address = email.sEmailAddr;
                                destContact.Email3DisplayName = email.sLabel;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies one PSRawContact to an Outlook item, running the Process helpers, names, IM,
        /// email and picture in that order, without saving. Returns false only when writing the
        /// temporary picture file fails with an IOException. Nickname and structured name are never
        /// cleared, even on a full update; they are only overwritten when the record carries them.
        /// </summary>
        private static bool UpdateContactImpl(PSRawContact sourceContact, ContactItem destContact, bool bFully) {

            // handle Events (Birthday|Anniversary)
            ProcessEvents(sourceContact, destContact, bFully);

            // Phone Numbers
            ProcessPhones(sourceContact, destContact, bFully);

            // Address objects
            ProcessAddresses(sourceContact, destContact, bFully);

            // Website
            ProcessWebsites(sourceContact, destContact, bFully);

            // Work
            ProcessCompanies(sourceContact, destContact, bFully);
            
            // Only the nickname text is copied; its type is not written to Outlook.
            if (null != sourceContact.nickname)
            {
                destContact.NickName = sourceContact.nickname.sName;
            }

            // All six name fields are replaced together, so a null part in the record empties that
            // Outlook field.
            if (null != sourceContact.structuredName)
            {
                destContact.FirstName = sourceContact.structuredName.sGivenName;
                destContact.LastName = sourceContact.structuredName.sFamilyName;
                destContact.MiddleName = sourceContact.structuredName.sMiddleName;
                destContact.FullName  = sourceContact.structuredName.sDisplayName;
                destContact.Suffix = sourceContact.structuredName.sSuffix;
                destContact.Title = sourceContact.structuredName.sPrefix;
            }

            // Messaging
            ProcessIMs(sourceContact, destContact, bFully);
             
            // E-Mail
            ProcessEmails(sourceContact, destContact, bFully);

            // Picture: a partial update keeps the picture when the record carries none.
            if (bFully || null != sourceContact.photo)
            {
                destContact.RemovePicture ();
            }
            
            // The picture goes in through a temporary file, because AddPicture takes a file path
            // rather than bytes.
            if (null != sourceContact.photo)
            {
                if ( null != sourceContact.photo.bytePhoto )
                {
                    // create a temporary file
                    try
                    {
                        // GetTempFileName creates an empty file, which FileMode.Open then requires
                        // to exist.
                        var tempFileName = Path.GetTempFileName();

                        var fileStream = new FileStream(tempFileName, FileMode.Open, FileAccess.Write);
                        fileStream.Write(sourceContact.photo.bytePhoto, 0, sourceContact.photo.bytePhoto.Count());
                        fileStream.Close();

                        // import the image
                        destContact.AddPicture(tempFileName);

                        // Deleted only after AddPicture has read it. If an IOException occurs
                        // earlier in the block, the temporary file is left on disk.
                        File.Delete(tempFileName);
                    }
                    catch (IOException)
                    {
                        // An IO failure ends the update with false, so the caller does not save
                        // the item. Other exceptions from AddPicture are not caught here.
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes a contact found in the cache from Connect and returns true. An EntryID that is
        /// not cached returns false.
        /// </summary>
        public bool DeleteContact(string entryId)
        {
            ContactItem contact;
            // Only cached contacts can be deleted, so one added by AddContact after the last
            // Connect returns false.
            if (!contactItems.TryGetValue(entryId, out contact))
            {
                return false;
            }

            // DeleteContact
            if (null != contact)
            {
                // The entry stays in the cache after the delete, so a later GetContact or
                // UpdateContact for this EntryID still finds the deleted item.
                contact.Delete();
                return true;
            }
            return false;
        }

        #endregion
    }
}
