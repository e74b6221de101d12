// Stand-in for the Windows address-book COM server that Outlook and Outlook Express keep (not in this repo): a
// contact and a group as read from the address-book file, and the writable contact (NPropertyContactClass, created
// with new, as the code creates the COM class).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NAddrBookAccessLib
{
    /// <summary>
    /// A contact as it was stored when it was read.
    /// </summary>
    internal class NContactItem : INContactItem
    {
        #region Fields

        private readonly ContactRecord record;
        private string picturePath;

        #endregion

        #region Constructors

        /// <summary>
        /// Wraps a record read from the file.
        /// </summary>
        /// <param name="record">The record.</param>
        public NContactItem(ContactRecord record)
        {
            this.record = record;
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public string EntryID
        {
            get { return record.EntryID; }
        }

        /// <inheritdoc />
        public DateTime LastModificationTime
        {
            get { return record.LastModificationTime; }
        }

        /// <inheritdoc />
        public string NickName
        {
            get { return record.NickName; }
        }

        /// <summary>
        /// Gets the path of a temporary file that holds the picture (written on the first read), or null.
        /// </summary>
        public string Picture
        {
            get
            {
                if (picturePath == null && record.Picture != null)
                {
                    picturePath = Path.GetTempFileName();
                    File.WriteAllBytes(picturePath, record.Picture);
                }

                return picturePath;
            }
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public _tagStructuredName Get_StructuredName()
        {
            return record.StructuredName ?? default(_tagStructuredName);
        }

        /// <inheritdoc />
        public _tagOrganization Get_Organization()
        {
            return record.Organization ?? default(_tagOrganization);
        }

        /// <inheritdoc />
        public _tagEmail[] Get_Emails()
        {
            return record.Email;
        }

        /// <inheritdoc />
        public _tagWebsite[] Get_Websites()
        {
            return record.Website;
        }

        /// <inheritdoc />
        public _tagStructuredPostal[] Get_StructuredPostals()
        {
            return record.StructuredPostal;
        }

        /// <inheritdoc />
        public _tagEvent[] Get_Events()
        {
            return record.Event;
        }

        /// <inheritdoc />
        public _tagPhone[] Get_Phones()
        {
            return record.Phone;
        }

        /// <inheritdoc />
        public _tagIM[] Get_Ims()
        {
            return record.IM;
        }

        /// <inheritdoc />
        public _tagRelation[] Get_Relations()
        {
            return record.Relation;
        }

        /// <inheritdoc />
        public string Get_Note(out bool isRtf)
        {
            isRtf = string.IsNullOrEmpty(record.Note) && !string.IsNullOrEmpty(record.NoteRTF);
            return isRtf ? record.NoteRTF : record.Note;
        }

        #endregion
    }

    /// <summary>
    /// A group as it was stored when it was read.
    /// </summary>
    internal class NContactGroup : INContactGroup
    {
        #region Fields

        private readonly string displayName;
        private readonly string[] members;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads a group element.
        /// </summary>
        /// <param name="element">The group element.</param>
        public NContactGroup(XElement element)
        {
            displayName = (string)element.Attribute("DisplayName");
            members = element.Elements("Member").Select(member => (string)member.Attribute("EntryID")).ToArray();
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public string DisplayName
        {
            get { return displayName; }
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public string[] GetContacts()
        {
            return members;
        }

        #endregion
    }

    /// <summary>
    /// A contact to write; NewContact and Update of the address book store what was set.
    /// </summary>
    public class NPropertyContactClass : NPropertyContact
    {
        #region Fields

        private readonly ContactRecord record = new ContactRecord();

        #endregion

        #region Properties

        /// <inheritdoc />
        public string NickName
        {
            get { return record.NickName; }
            set { record.NickName = value; }
        }

        /// <inheritdoc />
        public string Note
        {
            get { return record.Note; }
            set { record.Note = value; }
        }

        /// <inheritdoc />
        public string NoteRTF
        {
            get { return record.NoteRTF; }
            set { record.NoteRTF = value; }
        }

        /// <inheritdoc />
        public string Picture { get; set; }

        #endregion

        #region Methods

        /// <inheritdoc />
        public void Set_StructuredName(ref _tagStructuredName name)
        {
            record.StructuredName = name;
        }

        /// <inheritdoc />
        public void Set_Organization(ref _tagOrganization organization)
        {
            record.Organization = organization;
        }

        /// <inheritdoc />
        public void Set_Emails(_tagEmail[] emails)
        {
            record.Email = emails;
        }

        /// <inheritdoc />
        public void Set_Websites(_tagWebsite[] websites)
        {
            record.Website = websites;
        }

        /// <inheritdoc />
        public void Set_Phones(_tagPhone[] phones)
        {
            record.Phone = phones;
        }

        /// <inheritdoc />
        public void Set_Events(_tagEvent[] events)
        {
            record.Event = events;
        }

        /// <inheritdoc />
        public void Set_StructuredPostals(_tagStructuredPostal[] postals)
        {
            record.StructuredPostal = postals;
        }

        /// <inheritdoc />
        public void Set_Ims(_tagIM[] ims)
        {
            record.IM = ims;
        }

        /// <inheritdoc />
        public void Set_Relations(_tagRelation[] relations)
        {
            record.Relation = relations;
        }

        /// <summary>
        /// Gives what was set, with the picture file read in.
        /// </summary>
        /// <returns>The record to store.</returns>
        internal ContactRecord ToRecord()
        {
            record.Picture = string.IsNullOrEmpty(Picture) ? null : File.ReadAllBytes(Picture);
            return record;
        }

        #endregion
    }
}
