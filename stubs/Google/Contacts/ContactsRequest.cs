// Stand-in for the client library of the online contacts service and its sign-in service (not served, not rebuilt):
// the request object that reads and changes the account's groups, contacts and photos. The account is kept in a file
// on this machine (see GoogleAccount); every request signs in with the settings' credentials first. No network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.GData.Client;
using Google.GData.Contacts;

namespace Google.Contacts
{
    /// <summary>
    /// Requests on the account's contacts and groups.
    /// </summary>
    public class ContactsRequest
    {
        #region Constructors

        /// <summary>
        /// Creates the request object.
        /// </summary>
        /// <param name="settings">The settings whose credentials sign in.</param>
        public ContactsRequest(RequestSettings settings)
        {
            Settings = settings;
            Service = new Service(settings);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public RequestSettings Settings { get; private set; }

        /// <summary>
        /// Gets the sign-in service.
        /// </summary>
        public Service Service { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the account's groups.
        /// </summary>
        /// <param name="user">The user name (the stand-in holds the one account of the file).</param>
        /// <returns>The groups.</returns>
        public Feed<Group> GetGroups(string user)
        {
            return new Feed<Group>(GoogleAccount.Open(Settings).Groups);
        }

        /// <summary>
        /// Adds a contact or a group; it gets a new id under the feed address.
        /// </summary>
        /// <typeparam name="Y">Contact or Group.</typeparam>
        /// <param name="feedUri">The feed address.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>The stored entry, with its id.</returns>
        public Y Insert<Y>(Uri feedUri, Y entry)
        {
            GoogleAccount account = GoogleAccount.Open(Settings);
            string id = feedUri.AbsoluteUri + "/" + Guid.NewGuid().ToString("N");
            Contact contact = entry as Contact;
            if (contact != null)
            {
                contact.Id = id;
                account.Contacts.Add(contact);
            }
            else
            {
                Group group = (Group)(object)entry;
                group.Id = id;
                account.Groups.Add(group);
            }

            account.Save();
            return entry;
        }

        /// <summary>
        /// Gets the contacts that a query asks for: the members of its group (all contacts when it names none), at
        /// most its number to retrieve.
        /// </summary>
        /// <typeparam name="Y">Contact.</typeparam>
        /// <param name="query">The query.</param>
        /// <returns>The contacts.</returns>
        public Feed<Y> Get<Y>(ContactsQuery query)
        {
            IEnumerable<Contact> contacts = GoogleAccount.Open(Settings).Contacts
                .Where(contact => string.IsNullOrEmpty(query.Group) || contact.GroupMembership.Any(membership => membership.HRef == query.Group));
            if (query.NumberToRetrieve > 0)
            {
                contacts = contacts.Take(query.NumberToRetrieve);
            }

            return new Feed<Y>(contacts.Cast<Y>());
        }

        /// <summary>
        /// Deletes a contact.
        /// </summary>
        /// <typeparam name="Y">Contact.</typeparam>
        /// <param name="entry">The contact.</param>
        /// <exception cref="GDataRequestException">The account has no such contact.</exception>
        public void Delete<Y>(Y entry)
        {
            GoogleAccount account = GoogleAccount.Open(Settings);
            account.Contacts.Remove(account.Find((Contact)(object)entry));
            account.Save();
        }

        /// <summary>
        /// Stores a contact's photo.
        /// </summary>
        /// <param name="contact">The contact.</param>
        /// <param name="photo">The photo.</param>
        /// <exception cref="GDataRequestException">The account has no such contact.</exception>
        public void SetPhoto(Contact contact, Stream photo)
        {
            GoogleAccount account = GoogleAccount.Open(Settings);
            MemoryStream bytes = new MemoryStream();
            photo.CopyTo(bytes);
            account.Find(contact).Photo = bytes.ToArray();
            account.Save();
        }

        /// <summary>
        /// Reads a contact's photo.
        /// </summary>
        /// <param name="contact">The contact.</param>
        /// <returns>The photo, or null when the contact has none.</returns>
        /// <exception cref="GDataRequestException">The account has no such contact.</exception>
        public Stream GetPhoto(Contact contact)
        {
            byte[] photo = GoogleAccount.Open(Settings).Find(contact).Photo;
            return photo == null ? null : new MemoryStream(photo);
        }

        #endregion
    }
}
