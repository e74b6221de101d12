/*
 * Converts contact records between three shapes: the address-book item types (INContactItem,
 * NPropertyContact and their _tag structs), the PS* raw-contact objects, and Google Contacts API
 * Contact entries. ToRawContact and FromRawContact move data between the address book and
 * PSRawContact. ToGMailContact and ToPSRawContact move it between PSRawContact and Google
 * contacts, so PSRawContact is the form that sits between the other two. Numeric type codes and
 * Google rel URIs are translated by GetRel and GetiType, which pick a code table by GContactField.
 * Timestamps travel as millisecond counts from the Unix epoch, and RTF note text is converted
 * through one static RichTextBox that is only used on the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Security.Principal;
using System.Windows.Threading;
using Google.Contacts;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using NAddrBookAccessLib;
using DesktopClientLib.Services;

namespace DeviceSync.PimSync
{
    /// <summary>
    /// Holds no per-call state: every conversion builds new objects and returns them, and only the
    /// epoch value and the shared RichTextBox are static. The extension methods let callers write
    /// raw.ToGMailContact(group) or contact.ToPSRawContact(request), and IsNullOrEmpty also works
    /// on any sequence.
    /// </summary>
    public static class NContactItemAdapter
    {
        /// <summary>
        /// Unix epoch in UTC, the zero point for every millisecond value this class writes or reads
        /// (sSync2 and event start dates). Its Kind is Utc, so DateTime values rebuilt by
        /// MillisToDateTime are UTC as well.
        /// </summary>
        private static DateTime utc1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// One RichTextBox shared by all calls and used only to convert between RTF and plain text.
        /// Both uses go through InvokeOnDispatcher, so its Rtf and Text properties are only touched
        /// on the dispatcher thread, one action at a time. Any new use should keep to that, because
        /// setting one property and reading the other back are two steps that must not interleave
        /// with another conversion.
        /// </summary>
        private static RichTextBox rtb = new RichTextBox();

        /// <summary>
        /// Google contact rel URIs. GetRel turns numeric type codes into these and GetiType turns
        /// them back; which code means which URI depends on the GContactField, as laid out in those
        /// two methods.
        /// </summary>
        private const string HomeRel = "http://schemas.google.com/g/2005#home";
        private const string MobileRel = "http://schemas.google.com/g/2005#mobile";
        private const string WorkRel = "http://schemas.google.com/g/2005#work";
        private const string WorkFaxRel = "http://schemas.google.com/g/2005#work_fax";
        /// <summary>
        /// GetRel returns this for code 5 on phone-like fields, but GetiType has no branch for it,
        /// so it comes back as null.
        /// </summary>
        private const string WorkPagerRel = "http://schemas.google.com/g/2005#work_pager";
        /// <summary>
        /// Appears only in the postal-address tables, as code 3 in both directions.
        /// </summary>
        private const string OtherRel = "http://schemas.google.com/g/2005#other";

        public static string AccountName
        {
            get { return "Outlook Contacts (" + WindowsIdentity.GetCurrent().Name + ")"; }
        }

        /// <summary>
        /// Constant account type that ToRawContact writes into metadata.sAccountType of each raw
        /// contact.
        /// </summary>
        public static string AccountType
        {
            get { return "com.ellemex.android.zennedex"; }
        }

        /// <summary>
        /// Milliseconds since utc1970. DateTime subtraction works on ticks and ignores Kind, so the
        /// value is measured exactly as given, with no time zone conversion. The cast to long drops
        /// any fraction toward zero: 1970-01-02 00:00:00.0007 gives 86400000. Times before the
        /// epoch give negative numbers.
        /// </summary>
        public static long ToTimeInMillis(DateTime dateTime)
        {
            TimeSpan timeSpan = dateTime - utc1970;

            return (long)timeSpan.TotalMilliseconds;
        }

        /// <summary>
        /// Inverse of ToTimeInMillis: 86400000 gives 1970-01-02 00:00 with Kind Utc, because adding
        /// a TimeSpan keeps the Kind of utc1970. TimeSpan.FromMilliseconds throws OverflowException
        /// for values outside TimeSpan's range, and the addition throws ArgumentOutOfRangeException
        /// when the result falls outside DateTime's range.
        /// </summary>
        public static DateTime MillisToDateTime(long value)
        {
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(value);
            DateTime dateTime = utc1970 + timeSpan;

            return dateTime;
        }

        /// <summary>
        /// Reads one address-book item into a new PSRawContact; a null item gives null. Metadata is
        /// always filled. With isMetadataOnly the method returns right after the metadata, so none
        /// of the other getters on the item are called and every data field of the result stays
        /// null.
        /// </summary>
        public static PSRawContact ToRawContact(INContactItem item, bool isMetadataOnly)
        {
            if (item == null) return null;

            PSRawContact raw = new PSRawContact();
            raw.metadata = new PSRawContactMetaData();
            raw.metadata.sAccountType = AccountType;
            raw.metadata.sAccountName = AccountName;
            // iDeletedSpecified marks the zero in iDeleted as set, so every contact produced here
            // is explicitly flagged as not deleted.
            raw.metadata.iDeletedSpecified = true;
            raw.metadata.iDeleted = 0;
            raw.metadata.sSync1 = item.EntryID; // store EntryID
            // sSync2 is the ToTimeInMillis value written as a string in the current culture; one
            // minute after the epoch gives "60000". Together with the EntryID in sSync1 it ties
            // the raw contact to one store item and its last change.
            raw.metadata.sSync2 = ToTimeInMillis(item.LastModificationTime).ToString(CultureInfo.CurrentCulture); // store LastModificationTime

            // Metadata-only result: nothing below runs, so the name, lists, note, photo and
            // organization stay null.
            if (isMetadataOnly) return raw;

            // name
            _tagStructuredName tagStructuredName = item.Get_StructuredName();
            // The structured name is copied field by field and always attached, even when every
            // part is null or empty. The list fields below behave differently: they stay null when
            // the item has no entries.
            PSStructuredName name = new PSStructuredName();
            name.sDisplayName = tagStructuredName.sDisplayName;
            name.sFamilyName = tagStructuredName.sFamilyName;
            name.sGivenName = tagStructuredName.sGivenName;
            name.sMiddleName = tagStructuredName.sMiddleName;
            name.sPhoneticFamilyName = tagStructuredName.sPhoneticFamilyName;
            name.sPhoneticGivenName = tagStructuredName.sPhoneticGivenName;
            name.sPhoneticMiddleName = tagStructuredName.sPhoneticMiddleName;
            name.sPrefix = tagStructuredName.sPrefix;
            name.sSuffix = tagStructuredName.sSuffix;
            raw.structuredName = name;

            // emails
            _tagEmail[] tagEmails = item.Get_Emails();
            // Each list field follows the same pattern: a null or empty source array leaves the
            // raw field null rather than an empty array; otherwise each source entry becomes one
            // PS entry, in the same order.
            if (tagEmails != null && tagEmails.Length > 0)
            {
                List<PSEmail> emailList = new List<PSEmail>();

                foreach (_tagEmail tagEmail in tagEmails)
                {
                    PSEmail email = new PSEmail();
                    email.sEmailAddr = tagEmail.sEmailAddr;
                    email.sLabel = tagEmail.sLabel;
                    email.iIsPrimary = tagEmail.bIsPrimary;
                    email.iEmailTypeSpecified = true;
                    // Every email gets type 0 here whatever the item holds. Later, GetRel maps 0
                    // to its default case, so these emails reach Google with the home rel unless
                    // they carry a label.
                    email.iEmailType = 0;

                    emailList.Add(email);
                }

                raw.emails = emailList.ToArray();
            }

            // websites
            _tagWebsite[] tagWebsites = item.Get_Websites();
            if (tagWebsites != null && tagWebsites.Length > 0)
            {
                List<PSWebsite> websiteList = new List<PSWebsite>();

                foreach (_tagWebsite tagWebsite in tagWebsites)
                {
                    PSWebsite website = new PSWebsite();
                    // The store's lType becomes the raw iType unchanged; iTypeSpecified marks it
                    // as present.
                    website.iType = tagWebsite.lType;
                    website.sLabel = tagWebsite.sLabel;
                    website.sUrl = tagWebsite.sUrl;
                    website.iIsPrimary = tagWebsite.bIsPrimary;
                    website.iTypeSpecified = true;

                    websiteList.Add(website);
                }

                raw.websites = websiteList.ToArray();
            }

            // structuredPostals
            _tagStructuredPostal[] tagStructuredPostals = item.Get_StructuredPostals();
            if (tagStructuredPostals != null && tagStructuredPostals.Length > 0)
            {
                List<PSStructuredPostal> structuredPostalList = new List<PSStructuredPostal>();

                foreach (_tagStructuredPostal tagStructuredPostal in tagStructuredPostals)
                {
                    PSStructuredPostal structuredPostal = new PSStructuredPostal();
                    structuredPostal.sCity = tagStructuredPostal.sCity;
                    structuredPostal.sCountry = tagStructuredPostal.sCountry;
                    structuredPostal.sFormattedAddress = tagStructuredPostal.sFormattedAddress;
                    structuredPostal.sLabel = tagStructuredPostal.sLabel;
                    structuredPostal.sNeighborhood = tagStructuredPostal.sNeighborhood;
                    structuredPostal.sPoBox = tagStructuredPostal.sPoBox;
                    structuredPostal.sPostCode = tagStructuredPostal.sPostCode;
                    structuredPostal.sRegion = tagStructuredPostal.sRegion;
                    structuredPostal.sStreet = tagStructuredPostal.sStreet;
                    // The postal type code is copied as is. In ToGMailContact, GetRel reads it
                    // with the postal table: 1 home, 2 work, 3 other, anything else home.
                    structuredPostal.iType = tagStructuredPostal.lType;
                    structuredPostal.iTypeSpecified = true;

                    structuredPostalList.Add(structuredPostal);
                }

                raw.structuredPostals = structuredPostalList.ToArray();
            }

            // nickname
            string nickName = item.NickName;
            // A null or empty nickname leaves raw.nickname null instead of producing an empty
            // PSNickname.
            if (!string.IsNullOrEmpty(nickName))
            {
                PSNickname nickname = new PSNickname();
                nickname.sName = nickName;
                raw.nickname = nickname;
            }

            // notes
            bool isRTF;
            // Get_Note reports through isRTF whether the returned text is RTF. Only plain text is
            // put into the raw contact, so RTF is converted first.
            string note = item.Get_Note(out isRTF);
            if (!string.IsNullOrEmpty(note))
            {
                PSNote psn = new PSNote();

                // RTF is turned into plain text by loading it into the shared RichTextBox through
                // Rtf and reading Text back. The lambda captures note and psn, and
                // InvokeOnDispatcher returns only after it has run, so psn.sNote is already set
                // when the note is attached below.
                if (isRTF)
                {
                    Action action = new Action( () =>
                        {
                            rtb.Rtf = note;
                            psn.sNote = rtb.Text;
                        } );

                    InvokeOnDispatcher(action);
                }
                else
                {
                    psn.sNote = note;
                }

                // Only one note is produced. FromRawContact and ToGMailContact likewise read just
                // notes[0].
                raw.notes = new PSNote[1];
                raw.notes[0] = psn;
            }

            // events
            _tagEvent[] tagEvents = item.Get_Events();
            if (tagEvents != null && tagEvents.Length > 0)
            {
                List<PSEvent> eventList = new List<PSEvent>();

                foreach (_tagEvent tagEvent in tagEvents)
                {
                    PSEvent evt = new PSEvent();
                    evt.iType = tagEvent.lType;
                    // Event start dates are stored as epoch milliseconds in a current-culture
                    // string, the form FromRawContact parses back with the same culture; an event
                    // one day after the epoch gives "86400000".
                    evt.sStartDate = ToTimeInMillis(tagEvent.dtStartDate).ToString(CultureInfo.CurrentCulture);
                    evt.iTypeSpecified = true;

                    eventList.Add(evt);
                }

                raw.events = eventList.ToArray();
            }

            // phones
            _tagPhone[] tagPhones = item.Get_Phones();
            // Phones carry only type and number. _IDSpecified is false so no ID is attached, and
            // iIsPrimary is fixed at 0 with iIsPrimarySpecified true.
            if (tagPhones != null && tagPhones.Length > 0)
            {
                List<PSPhone> phoneList = new List<PSPhone>();

                foreach (_tagPhone tagPhone in tagPhones)
                {
                    PSPhone phone = new PSPhone();
                    phone.iType = tagPhone.lType;
                    phone.sNumber = tagPhone.sNumber;
                    phone._IDSpecified = false;
                    phone.iTypeSpecified = true;
                    phone.iIsPrimary = 0;
                    // Because iIsPrimarySpecified is true on every phone, ToGMailContact, which
                    // tests that flag rather than iIsPrimary, makes the first of these phones with
                    // a number the primary one.
                    phone.iIsPrimarySpecified = true;

                    phoneList.Add(phone);
                }

                raw.phones = phoneList.ToArray();
            }

            // photo
            string imagePath = item.Picture;
            // item.Picture is a file path, and the whole file becomes bytePhoto. If the path does
            // not exist or cannot be opened, the FileStream constructor throws and the exception
            // leaves this method.
            if (!string.IsNullOrEmpty(imagePath))
            {
                FileStream stream = new FileStream(imagePath, FileMode.Open, FileAccess.Read);

                if (stream != null)
                {
                    // The buffer is sized from the stream length taken after the file is opened.
                    byte[] photoBytes = new byte[stream.Length];
                    stream.Read(photoBytes, 0, photoBytes.Length);
                    stream.Close();

                    if (photoBytes != null)
                    {
                        raw.photo = new PSPhoto();
                        raw.photo.bytePhoto = photoBytes;
                    }
                }
            }

            // organize
            _tagOrganization tagOrganization = item.Get_Organization();

            // The organization is always emitted as a one-element array, even when every field is
            // empty. After ToGMailContact, such a contact therefore carries one Google
            // organization, marked primary either by its own flag or by the fallback there.
            PSOrganization organization = new PSOrganization();
            organization.sCompany = tagOrganization.sCompany;
            organization.sDepartment = tagOrganization.sDepartment;
            organization.sJobDescription = tagOrganization.sJobDescription;
            organization.sLabel = tagOrganization.sLabel;
            organization.sOfficeLocation = tagOrganization.sOfficeLocation;
            organization.sPhoneticName = tagOrganization.sPhoneticName;
            organization.sSymbol = tagOrganization.sSymbol;
            organization.sTitle = tagOrganization.sTitle;
            // iTypeSpecified is set while iType keeps the value the PSOrganization constructor
            // gave it.
            organization.iTypeSpecified = true;

            raw.organizations = new PSOrganization[1];
            raw.organizations[0] = organization;

            // ims
            _tagIM[] tagIms = item.Get_Ims();
            // Instant-messaging entries copy type, data, custom protocol and label; _IDSpecified
            // false leaves out an ID as for phones.
            if (tagIms != null && tagIms.Length > 0)
            {
                List<PSIm> imList = new List<PSIm>();

                foreach (_tagIM tagIm in tagIms)
                {
                    PSIm im = new PSIm();
                    im.iType = tagIm.lType;
                    im.sData = tagIm.sData;
                    im._IDSpecified = false;
                    im.iTypeSpecified = true;
                    im.sCustomProtocol = tagIm.sCustomProtocol;
                    im.sLabel = tagIm.sLabel;

                    imList.Add(im);
                }

                raw.ims = imList.ToArray();
            }

            // relations
            _tagRelation[] tagRelations = item.Get_Relations();
            // Relations copy type, name and label; as with phones and IMs, no ID is attached.
            if (tagRelations != null && tagRelations.Length > 0)
            {
                List<PSRelation> relationList = new List<PSRelation>();

                foreach (_tagRelation tagRelation in tagRelations)
                {
                    PSRelation relation = new PSRelation();
                    relation.iType = tagRelation.lType;
                    relation.sName = tagRelation.sName;
                    relation._IDSpecified = false;
                    relation.iTypeSpecified = true;
                    relation.sLabel = tagRelation.sLabel;

                    relationList.Add(relation);
                }

                raw.relations = relationList.ToArray();
            }

            // The contact returned here has no primary flags set on emails, IMs or websites beyond
            // what the store reported, and phones are all marked with iIsPrimary 0.
            return raw;
        }

        /// <summary>
        /// Runs the RTF note conversion synchronously on the WPF application's dispatcher. It is a method of its
        /// own so that the converters around it compile and run where WPF is missing.
        /// </summary>
        private static void InvokeOnDispatcher(Action action)
        {
            // Application.Current is the running WPF Application; when the process hosts none it
            // is null and this line throws NullReferenceException before the action runs. The
            // calling thread waits until the dispatcher has run the action at Background priority,
            // so the dispatcher must be free to work through its queue while the caller waits.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, action);
        }

        /// <summary>
        /// Builds a new address-book property contact from a PSRawContact, the reverse of
        /// ToRawContact for the data fields; metadata is not read. raw must not be null, since
        /// raw.structuredName is read first without a check. Each Set_ call is made only when the
        /// raw field has data, so absent fields are never written to the new contact.
        /// </summary>
        public static NPropertyContact FromRawContact(PSRawContact raw)
        {
            NPropertyContact propContact = new NPropertyContactClass();

            // Name
            PSStructuredName name = raw.structuredName;
            if (name != null)
            {
                _tagStructuredName tagStructuredName = new _tagStructuredName();
                tagStructuredName.sDisplayName = name.sDisplayName;
                tagStructuredName.sFamilyName = name.sFamilyName;
                tagStructuredName.sGivenName = name.sGivenName;
                tagStructuredName.sMiddleName = name.sMiddleName;
                tagStructuredName.sPhoneticFamilyName = name.sPhoneticFamilyName;
                tagStructuredName.sPhoneticGivenName = name.sPhoneticGivenName;
                tagStructuredName.sPhoneticMiddleName = name.sPhoneticMiddleName;
                tagStructuredName.sPrefix = name.sPrefix;
                tagStructuredName.sSuffix = name.sSuffix;

                // The filled struct is passed by reference to Set_StructuredName; a null raw name
                // skips the call entirely.
                propContact.Set_StructuredName(ref tagStructuredName);
            }

            // eMails
            PSEmail[] emails = raw.emails;
            if (emails != null && emails.Length > 0)
            {
                List<_tagEmail> tagEmailList = new List<_tagEmail>();

                foreach (PSEmail email in emails)
                {
                    _tagEmail tagEmail = new _tagEmail();
                    tagEmail.sEmailAddr = email.sEmailAddr;
                    tagEmail.sLabel = email.sLabel;
                    // A null iIsPrimary becomes 0; a set value is copied, so 1 stays 1.
                    tagEmail.bIsPrimary = email.iIsPrimary == null ? 0 : (int)email.iIsPrimary;

                    tagEmailList.Add(tagEmail);
                }

                propContact.Set_Emails(tagEmailList.ToArray());
            }

            // webSites
            PSWebsite[] websites = raw.websites;
            if (websites != null && websites.Length > 0)
            {
                List<_tagWebsite> tagWebSiteList = new List<_tagWebsite>();

                foreach (PSWebsite website in websites)
                {
                    _tagWebsite tagWebSite = new _tagWebsite();
                    // Null type codes become 0 here and in every list below. A Google rel that
                    // GetiType cannot map, such as a work_pager phone, reaches this point as a
                    // null iType and is therefore stored as type 0.
                    tagWebSite.lType = website.iType == null ? 0 : (int)website.iType;
                    tagWebSite.sLabel = website.sLabel;
                    tagWebSite.sUrl = website.sUrl;
                    tagWebSite.bIsPrimary = website.iIsPrimary == null ? 0 : (int)website.iIsPrimary;

                    tagWebSiteList.Add(tagWebSite);
                }

                propContact.Set_Websites(tagWebSiteList.ToArray());
            }

            // phones
            PSPhone[] phones = raw.phones;
            if (phones != null && phones.Length > 0)
            {
                List<_tagPhone> tagPhoneList = new List<_tagPhone>();

                foreach (PSPhone phone in phones)
                {
                    _tagPhone tagPhone = new _tagPhone();
                    tagPhone.lType = phone.iType == null ? 0 : (int)phone.iType;
                    // Only type and number reach the store; the raw phone's label and primary flag
                    // are not written.
                    tagPhone.sNumber = phone.sNumber;

                    tagPhoneList.Add(tagPhone);
                }

                propContact.Set_Phones(tagPhoneList.ToArray());
            }

            // events
            PSEvent[] events = raw.events;
            if (events != null && events.Length > 0)
            {
                List<_tagEvent> tagEventList = new List<_tagEvent>();

                foreach (PSEvent evt in events)
                {
                    _tagEvent tagEvent = new _tagEvent();
                    tagEvent.lType = evt.iType == null ? 0 : (int)evt.iType;

                    try
                    {
                        // sStartDate is parsed with the current culture, matching the ToString in
                        // ToRawContact: "86400000" becomes 1970-01-02 00:00 UTC. Convert.ToInt64
                        // returns 0 for a null string, so an event with no start date becomes the
                        // epoch itself rather than being skipped.
                        long lStartDate = Convert.ToInt64(evt.sStartDate, CultureInfo.CurrentCulture);
                        tagEvent.dtStartDate = MillisToDateTime(lStartDate);
                    }
                    catch (System.FormatException)
                    {
                        // An event without a readable start date is not written.
                        continue;
                    }

                    tagEventList.Add(tagEvent);
                }

                // Set_Events is called whenever the raw array had entries, so if every event was
                // skipped it receives an empty array.
                propContact.Set_Events(tagEventList.ToArray());
            }

            // structuredPostal
            PSStructuredPostal[] structuredPostals = raw.structuredPostals;
            if (structuredPostals != null && structuredPostals.Length > 0)
            {
                List<_tagStructuredPostal> structuredPostalList = new List<_tagStructuredPostal>();

                foreach (PSStructuredPostal structuredPostal in structuredPostals)
                {
                    _tagStructuredPostal tagStructuredPostal = new _tagStructuredPostal();
                    tagStructuredPostal.sCity = structuredPostal.sCity;
                    tagStructuredPostal.sCountry = structuredPostal.sCountry;
                    tagStructuredPostal.sFormattedAddress = structuredPostal.sFormattedAddress;
                    tagStructuredPostal.sLabel = structuredPostal.sLabel;
                    tagStructuredPostal.sNeighborhood = structuredPostal.sNeighborhood;
                    tagStructuredPostal.sPoBox = structuredPostal.sPoBox;
                    tagStructuredPostal.sPostCode = structuredPostal.sPostCode;
                    tagStructuredPostal.sRegion = structuredPostal.sRegion;
                    tagStructuredPostal.sStreet = structuredPostal.sStreet;
                    tagStructuredPostal.lType = structuredPostal.iType == null ? 0 : (int)structuredPostal.iType;

                    structuredPostalList.Add(tagStructuredPostal);
                }

                propContact.Set_StructuredPostals(structuredPostalList.ToArray());
            }

            // nickName
            if (raw.nickname != null)
            {
                // An empty nickname is not written, so NickName keeps the value the new contact
                // started with.
                if (!string.IsNullOrEmpty(raw.nickname.sName))
                {
                    propContact.NickName = raw.nickname.sName;
                }
            }

            // Note
            if (raw.notes != null && raw.notes.Length > 0 && !string.IsNullOrEmpty(raw.notes[0].sNote))
            {
                // Plain text goes to Note, and an RTF version goes to NoteRTF. The RTF is produced
                // on the dispatcher by assigning the text to the shared RichTextBox and reading
                // Rtf back. Only notes[0] is used.
                propContact.Note = raw.notes[0].sNote;

                Action action = new Action(() =>
                {
                    rtb.Text = raw.notes[0].sNote;
                    propContact.NoteRTF = rtb.Rtf;
                });

                InvokeOnDispatcher(action);
            }

            // Photo
            if (raw.photo != null && raw.photo.bytePhoto != null)
            {
                // The store takes a picture path rather than bytes, so the photo is written to a
                // new temporary file whose path becomes Picture. Path.GetTempFileName creates an
                // empty file with a unique name, and File.Create then opens it with truncation for
                // the write.
                string fileName = Path.GetTempFileName();
                FileStream stream = System.IO.File.Create(fileName);
                stream.Write(raw.photo.bytePhoto, 0, raw.photo.bytePhoto.Length);
                stream.Flush();
                stream.Close();

                propContact.Picture = fileName;
            }

            // Organize
            PSOrganization[] organizations = raw.organizations;
            if (organizations != null && organizations.Length > 0)
            {
                _tagOrganization tagOrganization = new _tagOrganization();

                // Only the first organization is written; any further entries in the array are not
                // used, and type and primary flag are not copied.
                PSOrganization organization = organizations[0];
                tagOrganization.sCompany = organization.sCompany;
                tagOrganization.sDepartment = organization.sDepartment;
                tagOrganization.sJobDescription = organization.sJobDescription;
                tagOrganization.sLabel = organization.sLabel;
                tagOrganization.sOfficeLocation = organization.sOfficeLocation;
                tagOrganization.sPhoneticName = organization.sPhoneticName;
                tagOrganization.sSymbol = organization.sSymbol;
                tagOrganization.sTitle = organization.sTitle;

                propContact.Set_Organization(ref tagOrganization);
            }

            // Ims
            PSIm[] ims = raw.ims;
            if (ims != null && ims.Length > 0)
            {
                List<_tagIM> tagImList = new List<_tagIM>();

                foreach (PSIm im in ims)
                {
                    _tagIM tagIm = new _tagIM();
                    // IM type, custom protocol, data and label are copied; a null type code
                    // becomes 0.
                    tagIm.lType = im.iType == null ? 0 : (int)im.iType;
                    tagIm.sCustomProtocol = im.sCustomProtocol;
                    tagIm.sData = im.sData;
                    tagIm.sLabel = im.sLabel;

                    tagImList.Add(tagIm);
                }

                propContact.Set_Ims(tagImList.ToArray());
            }

            // Relations
            PSRelation[] relations = raw.relations;
            if (relations != null && relations.Length > 0)
            {
                List<_tagRelation> tagRelationList = new List<_tagRelation>();

                foreach (PSRelation relation in relations)
                {
                    _tagRelation tagRelation = new _tagRelation();
                    // Relation type, name and label are copied; a null type code becomes 0.
                    tagRelation.lType = relation.iType == null ? 0 : (int)relation.iType;
                    tagRelation.sName = relation.sName;
                    tagRelation.sLabel = relation.sLabel;

                    tagRelationList.Add(tagRelation);
                }

                propContact.Set_Relations(tagRelationList.ToArray());
            }

            return propContact;
        }

        /// <summary>
        /// Picks the code table used by GetRel and GetiType. Org, EMail, Phone, IM and Relation
        /// share one table, while PostalAddress and Website each have their own.
        /// </summary>
        private enum GContactField
        {
            Org,
            EMail,
            Phone,
            IM,
            PostalAddress,
            Website,
            Relation
        }

        /// <summary>
        /// Extension method that builds a new Google Contacts API Contact from a PSRawContact; null
        /// gives null. Each section copies only non-empty strings, sets a rel only when there is no
        /// label, and wraps each entry in try/catch so that an ArgumentException from the library
        /// drops just that entry and logs it through Trace. List sections also make sure exactly
        /// one added entry is primary.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public static Contact ToGMailContact(this PSRawContact rawContact, Google.Contacts.Group parentGroup)
        {
            if (rawContact == null) return null;

            Contact gmailContact = new Contact();

            // Membership is expressed by the group's Id as HRef; a null group leaves the contact
            // outside any group.
            if (parentGroup != null)
            {
                gmailContact.GroupMembership.Add(new GroupMembership() { HRef = parentGroup.Id });
            }

            // notes
            if (!IsNullOrEmpty(rawContact.notes))
            {
                // Only the first raw note becomes the entry content; later notes are not used.
                gmailContact.Content = rawContact.notes[0].sNote;
            }

            // name
            try
            {
                // If setting a name part throws ArgumentException, the exception is logged and
                // gmailContact.Name stays unset, because the assignment below is skipped.
                if (rawContact.structuredName != null)
                {
                    Name name = new Name();

                    if (!string.IsNullOrEmpty(rawContact.structuredName.sDisplayName))
                    {
                        name.FullName = rawContact.structuredName.sDisplayName;
                    }

                    if (!string.IsNullOrEmpty(rawContact.structuredName.sFamilyName))
                    {
                        name.FamilyName = rawContact.structuredName.sFamilyName;
                    }

                    if (!string.IsNullOrEmpty(rawContact.structuredName.sGivenName))
                    {
                        name.GivenName = rawContact.structuredName.sGivenName;
                    }

                    if (!string.IsNullOrEmpty(rawContact.structuredName.sPrefix))
                    {
                        name.NamePrefix = rawContact.structuredName.sPrefix;
                    }

                    if (!string.IsNullOrEmpty(rawContact.structuredName.sSuffix))
                    {
                        name.NameSuffix = rawContact.structuredName.sSuffix;
                    }

                    // A phonetic family name is kept only when the family name itself was set
                    // above; with an empty family name it is dropped. The same holds for the given
                    // name and its phonetic form.
                    if (!string.IsNullOrEmpty(name.FamilyName) && !string.IsNullOrEmpty(rawContact.structuredName.sPhoneticFamilyName))
                    {
                        name.FamilyNamePhonetics = rawContact.structuredName.sPhoneticFamilyName;
                    }

                    if (!string.IsNullOrEmpty(name.GivenName) && !string.IsNullOrEmpty(rawContact.structuredName.sPhoneticGivenName))
                    {
                        name.GivenNamePhonetics = rawContact.structuredName.sPhoneticGivenName;
                    }

                    gmailContact.Name = name;
                }
            }
            catch (ArgumentException aex)
            {
                System.Diagnostics.Trace.TraceInformation(String.Format(CultureInfo.CurrentCulture, "GContact Name error:{0}", aex.Message));
            }

            // nickname
            if (rawContact.nickname != null)
            {
                if (!string.IsNullOrEmpty(rawContact.nickname.sName))
                {
                    gmailContact.ContactEntry.Nickname = rawContact.nickname.sName;
                }
            }

            // organization

            if (!IsNullOrEmpty(rawContact.organizations))
            {
                // At most one organization ends up primary: an entry is marked primary only if its
                // flag is set and no earlier added entry was primary. Flags false, true, true give
                // Primary false, true, false. If no entry qualifies, the first added one is made
                // primary after the loop, so a non-empty list always has exactly one primary.
                bool hasPrimary = false;

                foreach (var org in rawContact.organizations)
                {
                    try
                    {
                        Organization gmailOrg = new Organization();
                        if (!string.IsNullOrEmpty(org.sDepartment))
                        {
                            gmailOrg.Department = org.sDepartment;
                        }

                        if (!string.IsNullOrEmpty(org.sJobDescription))
                        {
                            gmailOrg.JobDescription = org.sJobDescription;
                        }

                        if (!string.IsNullOrEmpty(org.sLabel))
                        {
                            gmailOrg.Label = org.sLabel;
                        }

                        if (!string.IsNullOrEmpty(org.sOfficeLocation))
                        {
                            gmailOrg.Location = org.sOfficeLocation;
                        }

                        if (!string.IsNullOrEmpty(org.sCompany))
                        {
                            gmailOrg.Name = org.sCompany;
                        }

                        // The test reads iIsPrimarySpecified, not iIsPrimary, so a raw entry
                        // counts as primary whenever that flag is true, whatever value iIsPrimary
                        // holds. ToPSRawContact writes the Google Primary flag into this same
                        // field, which keeps it across a round trip.
                        gmailOrg.Primary = !hasPrimary && org.iIsPrimarySpecified;

                        if (!string.IsNullOrEmpty(org.sSymbol))
                        {
                            gmailOrg.Symbol = org.sSymbol;
                        }

                        if (!string.IsNullOrEmpty(org.sTitle))
                        {
                            gmailOrg.Title = org.sTitle;
                        }

                        if (gmailOrg.Label == null)
                        {
                            // Organizations fall back to the work rel when iType is null;
                            // otherwise the shared table applies, so 3 gives work and an unknown
                            // code such as 9 gives home.
                            gmailOrg.Rel = GetRel(GContactField.Org, org.iType, WorkRel);
                        }

                        // Organizations are added even when every field is empty, unlike emails,
                        // phones and websites, which need an address, number or URL.
                        gmailContact.Organizations.Add(gmailOrg);
                        hasPrimary = hasPrimary || gmailOrg.Primary;
                    }
                    catch (ArgumentException aex)
                    {
                        // A failing entry is logged and skipped, and the loop moves on; because
                        // hasPrimary only changes after a successful add, a failed entry cannot
                        // take the primary slot.
                        System.Diagnostics.Trace.TraceInformation(String.Format(CultureInfo.CurrentCulture, "GContact Organization error:{0}", aex.Message));
                    }
                }

                if (!hasPrimary && gmailContact.Organizations.Count > 0)
                {
                    gmailContact.Organizations[0].Primary = true;
                }
            }

            // emails

            if (!IsNullOrEmpty(rawContact.emails))
            {
                // Emails follow the same primary rule as organizations.
                bool hasPrimary = false;

                foreach (var email in rawContact.emails)
                {
                    try
                    {
                        EMail gmailEmail = new EMail();
                        if (!string.IsNullOrEmpty(email.sEmailAddr))
                        {
                            gmailEmail.Address = email.sEmailAddr;
                        }

                        if (!string.IsNullOrEmpty(email.sLabel))
                        {
                            gmailEmail.Label = email.sLabel;
                        }

                        gmailEmail.Primary = !hasPrimary && email.iIsPrimarySpecified;

                        if (gmailEmail.Label == null)
                        {
                            // A null type gives home; type 0, which every email from ToRawContact
                            // carries, also gives home through GetRel's default case.
                            gmailEmail.Rel = GetRel(GContactField.EMail, email.iEmailType, HomeRel);
                        }

                        // Entries without an address are dropped. Because "hasPrimary" only changes
                        // for added entries, a primary flag on a dropped entry never blocks the
                        // fallback at the end.
                        if (!string.IsNullOrEmpty(gmailEmail.Address))
                        {
                            gmailContact.Emails.Add(gmailEmail);
                            hasPrimary = hasPrimary || gmailEmail.Primary;
                        }
                    }
                    catch (ArgumentException aex)
                    {
                        System.Diagnostics.Trace.TraceInformation(String.Format(CultureInfo.CurrentCulture, "GContact EMail error:{0}", aex.Message));
                    }
                }

                if (!hasPrimary && gmailContact.Emails.Count > 0)
                {
                    gmailContact.Emails[0].Primary = true;
                }
            }

            // ims

            if (!IsNullOrEmpty(rawContact.ims))
            {
                // IMs use the same primary rule, but they are added even without an address.
                bool hasPrimary = false;

                foreach (var im in rawContact.ims)
                {
                    try
                    {
                        IMAddress gmailIM = new IMAddress();
                        if (!string.IsNullOrEmpty(im.sData))
                        {
                            gmailIM.Address= im.sData;
                        }

                        if (!string.IsNullOrEmpty(im.sLabel))
                        {
                            gmailIM.Label = im.sLabel;
                        }

                        gmailIM.Primary = !hasPrimary && im.iIsPrimarySpecified;

                        if (gmailIM.Label == null)
                        {
                            gmailIM.Rel = GetRel(GContactField.IM, im.iType, HomeRel);
                        }

                        // ProtocolMajor takes the raw protocol code, or 0 when none is set.
                        gmailIM.ProtocolMajor = im.iProtocol.HasValue ? im.iProtocol.Value : 0;

                        gmailContact.IMs.Add(gmailIM);
                        hasPrimary = hasPrimary || gmailIM.Primary;
                    }
                    catch (ArgumentException aex)
                    {
                        System.Diagnostics.Trace.TraceInformation(String.Format(CultureInfo.CurrentCulture, "GContact IMAddress error:{0}", aex.Message));
                    }
                }

                if (!hasPrimary && gmailContact.IMs.Count > 0)
                {
                    gmailContact.IMs[0].Primary = true;
                }
            }

            // phones

            if (!IsNullOrEmpty(rawContact.phones))
            {
                // Phones use the same primary rule. Only entries with a number are added, so a
                // blank phone never becomes primary.
                bool hasPrimary = false;

                foreach (var phone in rawContact.phones)
                {
                    try
                    {
                        PhoneNumber gmailPhone = new PhoneNumber();

                        if (!string.IsNullOrEmpty(phone.sLabel))
                        {
                            gmailPhone.Label = phone.sLabel;
                        }

                        gmailPhone.Primary = !hasPrimary && phone.iIsPrimarySpecified;

                        if (gmailPhone.Label == null)
                        {
                            // Shared table: 1 home, 2 mobile, 3 work, 4 work fax, 5 work pager,
                            // anything else home; a null type also gives home.
                            gmailPhone.Rel = GetRel(GContactField.Phone, phone.iType, HomeRel);
                        }

                        if (!string.IsNullOrEmpty(phone.sNumber))
                        {
                            gmailPhone.Value = phone.sNumber;
                        }

                        if (!string.IsNullOrEmpty(gmailPhone.Value))
                        {
                            gmailContact.Phonenumbers.Add(gmailPhone);
                            hasPrimary = hasPrimary || gmailPhone.Primary;
                        }
                    }
                    catch (ArgumentException aex)
                    {
                        System.Diagnostics.Trace.TraceInformation(String.Format(CultureInfo.CurrentCulture, "GContact PhoneNumber error:{0}", aex.Message));
                    }
                }

                if (!hasPrimary && gmailContact.Phonenumbers.Count > 0)
                {
                    gmailContact.Phonenumbers[0].Primary = true;
                }
            }

            // structuredPostalAddress

            if (!IsNullOrEmpty(rawContact.structuredPostals))
            {
                // Postal addresses use the same primary rule and are added even when every address
                // part is empty.
                bool hasPrimary = false;

                foreach (var structuredPostal in rawContact.structuredPostals)
                {
                    try
                    {
                        StructuredPostalAddress gmailStructuredPostal = new StructuredPostalAddress();

                        if (!string.IsNullOrEmpty(structuredPostal.sLabel))
                        {
                            gmailStructuredPostal.Label = structuredPostal.sLabel;
                        }

                        gmailStructuredPostal.Primary = !hasPrimary && structuredPostal.iIsPrimarySpecified;

                        if (gmailStructuredPostal.Label == null)
                        {
                            // Postal table: 1 home, 2 work, 3 other, anything else or null home.
                            gmailStructuredPostal.Rel = GetRel(GContactField.PostalAddress, structuredPostal.iType, HomeRel);
                        }

                        if (!string.IsNullOrEmpty(structuredPostal.sCity))
                        {
                            gmailStructuredPostal.City = structuredPostal.sCity;
                        }

                        if (!string.IsNullOrEmpty(structuredPostal.sCountry))
                        {
                            gmailStructuredPostal.Country = structuredPostal.sCountry;
                        }

                        if (!string.IsNullOrEmpty(structuredPostal.sFormattedAddress))
                        {
                            gmailStructuredPostal.FormattedAddress = structuredPostal.sFormattedAddress;
                        }

                        if (!string.IsNullOrEmpty(structuredPostal.sNeighborhood))
                        {
                            gmailStructuredPostal.Neighborhood = structuredPostal.sNeighborhood;
                        }

                        if (!string.IsNullOrEmpty(structuredPostal.sPoBox))
                        {
                            gmailStructuredPostal.Pobox = structuredPostal.sPoBox;
                        }

                        if (!string.IsNullOrEmpty(structuredPostal.sPostCode))
                        {
                            gmailStructuredPostal.Postcode = structuredPostal.sPostCode;
                        }

                        if (!string.IsNullOrEmpty(structuredPostal.sRegion))
                        {
                            gmailStructuredPostal.Region = structuredPostal.sRegion;
                        }

                        if (!string.IsNullOrEmpty(structuredPostal.sStreet))
                        {
                            gmailStructuredPostal.Street = structuredPostal.sStreet;
                        }

                        gmailContact.PostalAddresses.Add(gmailStructuredPostal);
                        hasPrimary = hasPrimary || gmailStructuredPostal.Primary;
                    }
                    catch (ArgumentException aex)
                    {
                        System.Diagnostics.Trace.TraceInformation(String.Format(CultureInfo.CurrentCulture, "GContact StructuredPostalAddress error:{0}", aex.Message));
                    }
                }

                if (!hasPrimary && gmailContact.PostalAddresses.Count > 0)
                {
                    gmailContact.PostalAddresses[0].Primary = true;
                }
            }

            // websites

            if (!IsNullOrEmpty(rawContact.websites))
            {
                // Websites use the same primary rule; only entries with a URL are added.
                bool hasPrimary = false;

                foreach (var website in rawContact.websites)
                {
                    try
                    {
                        Website gmailWebsite = new Website();
                        if (!string.IsNullOrEmpty(website.sUrl))
                        {
                            gmailWebsite.Href = website.sUrl;
                        }

                        if (!string.IsNullOrEmpty(website.sLabel))
                        {
                            gmailWebsite.Label = website.sLabel;
                        }

                        gmailWebsite.Primary = !hasPrimary && website.iIsPrimarySpecified;

                        if (gmailWebsite.Label == null)
                        {
                            // Websites without a label get the literal rel "home-page" instead of
                            // a URI from GetRel. GetiType matches none of its URIs against it, so
                            // such a website comes back from ToPSRawContact with a null iType.
                            gmailWebsite.Rel = "home-page";
                        }

                        if (!string.IsNullOrEmpty(gmailWebsite.Href))
                        {
                            gmailContact.ContactEntry.Websites.Add(gmailWebsite);
                            hasPrimary = hasPrimary || gmailWebsite.Primary;
                        }
                    }
                    catch (ArgumentException aex)
                    {
                        System.Diagnostics.Trace.TraceInformation(String.Format(CultureInfo.CurrentCulture, "GContact Website error:{0}", aex.Message));
                    }
                }

                if (!hasPrimary && gmailContact.ContactEntry.Websites.Count > 0)
                {
                    gmailContact.ContactEntry.Websites[0].Primary = true;
                }
            }
                         
            // relations

            if (!IsNullOrEmpty(rawContact.relations))
            {
                // Relations have no primary flag. Each one is added, even without a name, and gets
                // the literal rel "partner" when it has no label.
                foreach (var relation in rawContact.relations)
                {
                    try
                    {
                        Relation gmailRelation = new Relation();

                        if (!string.IsNullOrEmpty(relation.sLabel))
                        {
                            gmailRelation.Label = relation.sLabel;
                        }

                        if (gmailRelation.Label == null)
                        {
                            gmailRelation.Rel = "partner";
                        }

                        if (!string.IsNullOrEmpty(relation.sName))
                        {
                            gmailRelation.Value = relation.sName;
                        }

                        gmailContact.ContactEntry.Relations.Add(gmailRelation);
                    }
                    catch (ArgumentException aex)
                    {
                        System.Diagnostics.Trace.TraceInformation(String.Format(CultureInfo.CurrentCulture, "GContact Relation error:{0}", aex.Message));
                    }
                }
            }

            // Contacts built here carry no ID or edit link of their own, only the group membership
            // set at the top.
            return gmailContact;
        }

        /// <summary>
        /// Extension method that reads a Google contact into a new PSRawContact, the reverse of
        /// ToGMailContact; null gives null. Metadata is left unset. contactsRequest is optional,
        /// and only when it is given is the photo fetched. Empty Google strings are never copied,
        /// so those raw fields stay null.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public static PSRawContact ToPSRawContact(this Contact gmailContact, ContactsRequest contactsRequest)
        {
            if (gmailContact == null) return null;

            PSRawContact rawContact = new PSRawContact();

            // name
            if (gmailContact.Name != null)
            {
                PSStructuredName psName = new PSStructuredName();

                if (!string.IsNullOrEmpty(gmailContact.Name.FullName))
                {
                    psName.sDisplayName = gmailContact.Name.FullName;
                }

                if (!string.IsNullOrEmpty(gmailContact.Name.FamilyName))
                {
                    psName.sFamilyName = gmailContact.Name.FamilyName;
                }

                if (!string.IsNullOrEmpty(gmailContact.Name.FamilyNamePhonetics))
                {
                    psName.sPhoneticFamilyName = gmailContact.Name.FamilyNamePhonetics;
                }

                if (!string.IsNullOrEmpty(gmailContact.Name.GivenName))
                {
                    psName.sGivenName = gmailContact.Name.GivenName;
                }

                if (!string.IsNullOrEmpty(gmailContact.Name.GivenNamePhonetics))
                {
                    psName.sPhoneticGivenName = gmailContact.Name.GivenNamePhonetics;
                }

                if (!string.IsNullOrEmpty(gmailContact.Name.NamePrefix))
                {
                    psName.sPrefix = gmailContact.Name.NamePrefix;
                }

                if (!string.IsNullOrEmpty(gmailContact.Name.NameSuffix))
                {
                    psName.sSuffix = gmailContact.Name.NameSuffix;
                }

                rawContact.structuredName = psName;
            }

            // nickname
            if (gmailContact.ContactEntry.Nickname != null)
            {
                PSNickname psNickname = new PSNickname();

                if (!string.IsNullOrEmpty(gmailContact.ContactEntry.Nickname))
                {
                    psNickname.sName = gmailContact.ContactEntry.Nickname;
                }

                rawContact.nickname = psNickname;
            }

            // photo

            if (contactsRequest != null)
            {
                // The photo is fetched through contactsRequest on each call. A null stream means
                // no photo and leaves rawContact.photo null, and the using block disposes the
                // stream however reading ends.
                using (Stream stream = contactsRequest.GetPhoto(gmailContact))
                {
                    if (stream != null)
                    {
                        List<byte> photoList = new List<byte>();

                        byte[] buffer = new byte[512];
                        // Reads 512-byte chunks until Read returns 0 or the stream stops being
                        // readable. Take(bytesRead) keeps only the bytes the last read filled, so
                        // a 1,300-byte photo arrives as 512 + 512 + 276 bytes. AddRange enumerates
                        // Take at once, before the update step swaps in a new buffer.
                        for (int bytesRead = 0; stream.CanRead && (bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0; buffer = new byte[512])
                        {
                            photoList.AddRange(buffer.Take(bytesRead));
                        }

                        // Copies the gathered bytes into an array of the exact length, the form
                        // PSPhoto holds.
                        byte[] photoBytes = new byte[photoList.Count];
                        for (int i = 0; i < photoList.Count; i++)
                        {
                            photoBytes[i] = photoList[i];
                        }

                        PSPhoto psPhoto = new PSPhoto();
                        psPhoto.bytePhoto = photoBytes;
                        rawContact.photo = psPhoto;
                    }
                }
            }

            // org
            if (!IsNullOrEmpty(gmailContact.Organizations))
            {
                // Arrays are sized to the Google collection and filled by index, so unlike
                // ToGMailContact no entry is dropped; an empty Google entry becomes a raw entry
                // with null fields.
                PSOrganization[] psOrgs = new PSOrganization[gmailContact.Organizations.Count];

                for (int i = 0; i < gmailContact.Organizations.Count; i++)
                {
                    PSOrganization psOrg = new PSOrganization();

                    if (!string.IsNullOrEmpty(gmailContact.Organizations[i].Department))
                    {
                        psOrg.sDepartment = gmailContact.Organizations[i].Department;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.Organizations[i].JobDescription))
                    {
                        psOrg.sJobDescription = gmailContact.Organizations[i].JobDescription;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.Organizations[i].Label))
                    {
                        psOrg.sLabel = gmailContact.Organizations[i].Label;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.Organizations[i].Location))
                    {
                        psOrg.sOfficeLocation = gmailContact.Organizations[i].Location;
                    }

                    // Primary is written to iIsPrimarySpecified, the field ToGMailContact reads
                    // back, so the primary entry keeps its flag across a round trip.
                    psOrg.iIsPrimarySpecified = gmailContact.Organizations[i].Primary;

                    if (!string.IsNullOrEmpty(gmailContact.Organizations[i].Symbol))
                    {
                        psOrg.sSymbol = gmailContact.Organizations[i].Symbol;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.Organizations[i].Title))
                    {
                        psOrg.sTitle = gmailContact.Organizations[i].Title;
                    }

                    // GetiType with a null default: an absent or unmapped rel leaves iType null.
                    // The work rel gives 3, home gives 1.
                    psOrg.iType = GetiType(GContactField.Org, gmailContact.Organizations[i].Rel, null);
                    psOrgs[i] = psOrg;
                }

                rawContact.organizations = psOrgs;
            }

            // emails

            if (!IsNullOrEmpty(gmailContact.Emails))
            {
                PSEmail[] psEmails = new PSEmail[gmailContact.Emails.Count];

                for (int i = 0; i < gmailContact.Emails.Count; i++)
                {
                    PSEmail psEmail = new PSEmail();

                    if (!string.IsNullOrEmpty(gmailContact.Emails[i].Address))
                    {
                        psEmail.sEmailAddr = gmailContact.Emails[i].Address;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.Emails[i].Label))
                    {
                        psEmail.sLabel = gmailContact.Emails[i].Label;
                    }

                    psEmail.iIsPrimarySpecified = gmailContact.Emails[i].Primary;
                    // The email's rel becomes iEmailType through the shared table, so home gives 1
                    // and an unmapped rel gives null.
                    psEmail.iEmailType = GetiType(GContactField.EMail, gmailContact.Emails[i].Rel, null);
                    psEmails[i] = psEmail;
                }

                rawContact.emails = psEmails;
            }

            // ims

            if (!IsNullOrEmpty(gmailContact.IMs))
            {
                PSIm[] psIms = new PSIm[gmailContact.IMs.Count];

                for (int i = 0; i < gmailContact.IMs.Count; i++)
                {
                    PSIm psIm = new PSIm();

                    if (!string.IsNullOrEmpty(gmailContact.IMs[i].Address))
                    {
                        psIm.sData = gmailContact.IMs[i].Address;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.IMs[i].Label))
                    {
                        psIm.sLabel = gmailContact.IMs[i].Label;
                    }

                    psIm.iIsPrimarySpecified = gmailContact.IMs[i].Primary;
                    // IM rels map through the shared table; the protocol is not read back.
                    psIm.iType = GetiType(GContactField.IM, gmailContact.IMs[i].Rel, null);
                    psIms[i] = psIm;
                }

                rawContact.ims = psIms;
            }

            // phones

            if (!IsNullOrEmpty(gmailContact.Phonenumbers))
            {
                PSPhone[] psPhones = new PSPhone[gmailContact.Phonenumbers.Count];

                for (int i = 0; i < gmailContact.Phonenumbers.Count; i++)
                {
                    PSPhone psPhone = new PSPhone();

                    if (!string.IsNullOrEmpty(gmailContact.Phonenumbers[i].Label))
                    {
                        psPhone.sLabel = gmailContact.Phonenumbers[i].Label;
                    }

                    psPhone.iIsPrimarySpecified = gmailContact.Phonenumbers[i].Primary;

                    if (!string.IsNullOrEmpty(gmailContact.Phonenumbers[i].Value))
                    {
                        psPhone.sNumber = gmailContact.Phonenumbers[i].Value;
                    }

                    // The work_pager rel has no branch in GetiType, so such a phone comes back
                    // with a null iType, which FromRawContact then stores as 0.
                    psPhone.iType = GetiType(GContactField.Phone, gmailContact.Phonenumbers[i].Rel, null);
                    psPhones[i] = psPhone;
                }

                rawContact.phones = psPhones;
            }

            // structuredPostals
            if (!IsNullOrEmpty(gmailContact.PostalAddresses))
            {
                PSStructuredPostal[] psPostals = new PSStructuredPostal[gmailContact.PostalAddresses.Count];

                for (int i = 0; i < gmailContact.PostalAddresses.Count; i++)
                {
                    PSStructuredPostal psPostal = new PSStructuredPostal();

                    if (!string.IsNullOrEmpty(gmailContact.PostalAddresses[i].Label))
                    {
                        psPostal.sLabel = gmailContact.PostalAddresses[i].Label;
                    }

                    psPostal.iIsPrimarySpecified = gmailContact.PostalAddresses[i].Primary;
                    // Postal rels use their own table: home 1, work 2, other 3, and any other
                    // non-empty rel 1; an empty rel gives null.
                    psPostal.iType = GetiType(GContactField.PostalAddress, gmailContact.PostalAddresses[i].Rel, null);

                    if (!string.IsNullOrEmpty(gmailContact.PostalAddresses[i].City))
                    {
                        psPostal.sCity = gmailContact.PostalAddresses[i].City;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.PostalAddresses[i].Country))
                    {
                        psPostal.sCountry = gmailContact.PostalAddresses[i].Country;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.PostalAddresses[i].FormattedAddress))
                    {
                        psPostal.sFormattedAddress = gmailContact.PostalAddresses[i].FormattedAddress;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.PostalAddresses[i].Neighborhood))
                    {
                        psPostal.sNeighborhood = gmailContact.PostalAddresses[i].Neighborhood;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.PostalAddresses[i].Pobox))
                    {
                        psPostal.sPoBox = gmailContact.PostalAddresses[i].Pobox;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.PostalAddresses[i].Postcode))
                    {
                        psPostal.sPostCode = gmailContact.PostalAddresses[i].Postcode;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.PostalAddresses[i].Region))
                    {
                        psPostal.sRegion = gmailContact.PostalAddresses[i].Region;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.PostalAddresses[i].Street))
                    {
                        psPostal.sStreet = gmailContact.PostalAddresses[i].Street;
                    }

                    psPostals[i] = psPostal;
                }

                rawContact.structuredPostals = psPostals;
            }

            // websites
            if (!IsNullOrEmpty(gmailContact.ContactEntry.Websites))
            {
                PSWebsite[] psWebsites = new PSWebsite[gmailContact.ContactEntry.Websites.Count];

                for (int i = 0; i < gmailContact.ContactEntry.Websites.Count; i++)
                {
                    PSWebsite psWebsite = new PSWebsite();

                    if (!string.IsNullOrEmpty(gmailContact.ContactEntry.Websites[i].Href))
                    {
                        psWebsite.sUrl = gmailContact.ContactEntry.Websites[i].Href;
                    }

                    if (!string.IsNullOrEmpty(gmailContact.ContactEntry.Websites[i].Label))
                    {
                        psWebsite.sLabel = gmailContact.ContactEntry.Websites[i].Label;
                    }

                    psWebsite.iIsPrimarySpecified = gmailContact.ContactEntry.Websites[i].Primary;
                    // Websites written by ToGMailContact carry the rel "home-page", which is not
                    // one of the URIs GetiType checks, so their iType comes back null.
                    psWebsite.iType = GetiType(GContactField.Website, gmailContact.ContactEntry.Websites[i].Rel, null);
                    psWebsites[i] = psWebsite;
                }

                rawContact.websites = psWebsites;
            }

            // relations
            if (!IsNullOrEmpty(gmailContact.ContactEntry.Relations))
            {
                PSRelation[] psRelations = new PSRelation[gmailContact.ContactEntry.Relations.Count];

                for (int i = 0; i < gmailContact.ContactEntry.Relations.Count; i++)
                {
                    PSRelation psRelation = new PSRelation();

                    if (!string.IsNullOrEmpty(gmailContact.ContactEntry.Relations[i].Label))
                    {
                        psRelation.sLabel = gmailContact.ContactEntry.Relations[i].Label;
                    }

                    // A relation's "partner" rel is not in the shared table, so its iType comes
                    // back null.
                    psRelation.iType = GetiType(GContactField.Relation, gmailContact.ContactEntry.Relations[i].Rel, null);

                    if (!string.IsNullOrEmpty(gmailContact.ContactEntry.Relations[i].Value))
                    {
                        psRelation.sName = gmailContact.ContactEntry.Relations[i].Value;
                    }

                    psRelations[i] = psRelation;
                }

                rawContact.relations = psRelations;
            }

            return rawContact;
        }

        /// <summary>
        /// Maps a numeric type code to a Google rel URI using the table chosen by field; a null
        /// code returns defaultValue unchanged. Example: Phone with 2 gives mobile, Website with 5
        /// gives work, PostalAddress with 2 gives work.
        /// </summary>
        private static string GetRel(GContactField field, int? iType, string defaultValue)
        {
            if (!iType.HasValue)
            {
                return defaultValue;
            }

            // Shared table for every field except postal and website: 1 home, 2 mobile, 3 work, 4
            // work fax, 5 work pager, anything else home.
            if (GContactField.PostalAddress != field && GContactField.Website != field)
            {
                switch (iType.Value)
                {
                    case 1:
                        return HomeRel;
                    case 2:
                        return MobileRel;
                    case 3:
                        return WorkRel;
                    case 4:
                        return WorkFaxRel;
                    case 5:
                        return WorkPagerRel;
                    default:
                        return HomeRel;
                }
            }

            // Website table: same as the shared one for 1 to 4, while 5 and unknown codes give
            // work instead of work pager and home.
            if (GContactField.Website == field)
            {
                switch (iType.Value)
                {
                    case 1:
                        return HomeRel;
                    case 2:
                        return MobileRel;
                    case 3:
                        return WorkRel;
                    case 4:
                        return WorkFaxRel;
                    case 5:
                        return WorkRel;
                    default:
                        return WorkRel;
                }
            }

            // Postal table, with its own numbering: 1 home, 2 work, 3 other, anything else home.
            if (GContactField.PostalAddress == field)
            {
                switch (iType.Value)
                {
                    case 1:
                        return HomeRel;
                    case 2:
                        return WorkRel;
                    case 3:
                        return OtherRel;
                    default:
                        return HomeRel;
                }
            }

            // Fallback for a field value that none of the three branches above handle.
            return HomeRel;
        }

        /// <summary>
        /// Reverse of GetRel: maps a rel URI to a type code using the table for field, comparing
        /// with current-culture case-insensitive equality. A null or empty rel returns
        /// defaultValue, which is null in every call in this class. The tables are not exact
        /// inverses: GetRel(Phone, 5) gives work pager, but that URI returns null here.
        /// </summary>
        private static int? GetiType(GContactField field, string rel, int? defaultValue)
        {
            if (string.IsNullOrEmpty(rel))
            {
                return defaultValue;
            }

            // Shared table: home 1, mobile 2, work 3, work fax 4; any other rel, including work
            // pager, gives null.
            if (GContactField.PostalAddress != field && GContactField.Website != field)
            {
                if (HomeRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 1;
                }
                else if (MobileRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 2;
                }
                else if (WorkRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 3;
                }
                else if (WorkFaxRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 4;
                }
                else
                {
                    return null;
                }
            }

            // Website table matches the shared one; literal rels such as "home-page" give null.
            if (GContactField.Website == field)
            {
                if (HomeRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 1;
                }
                else if (MobileRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 2;
                }
                else if (WorkRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 3;
                }
                else if (WorkFaxRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 4;
                }
                else
                {
                    return null;
                }
            }

            // Postal table: home 1, work 2, other 3. Unlike the other tables, an unknown rel gives
            // 1 rather than null.
            if (GContactField.PostalAddress == field)
            {
                if (HomeRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 1;
                }
                else if (WorkRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 2;
                }
                else if (OtherRel.Equals(rel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 3;
                }
                else
                {
                    return 1;
                }
            }
            
            // Fallback for a field value that none of the three branches above handle.
            return null;
        }

        /// <summary>
        /// Extension used on both raw arrays and the Google API collections; true for a null or
        /// empty sequence. Count() uses the collection's count when the sequence implements
        /// ICollection&lt;T&gt;, as arrays do, and otherwise enumerates the whole sequence.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> array)
        {
            if (array == null || array.Count() == 0)
            {
                return true;
            }

            return false;
        }
    }
}
