// Stand-in for the online contacts service and its sign-in service (not rebuilt): the account, kept in the XML file
// named by the environment variable DEVICESYNC_GOOGLE_ACCOUNT_FILE, read on every request and written on every
// change:
//   <Account User="alice@example.com" Password="secret">
//     <Group Id="account:alice%40example.com/groups/..." Title="SyncUP" />
//     <Contact Id="account:alice%40example.com/contacts/..." Content="note" Photo="(base64)">
//       <GroupMembership HRef="(group id)" />
//       <Name FullName="Ann Lee" GivenName="Ann" FamilyName="Lee" />
//       <ContactEntry Nickname="Annie"><Website Href="..." Rel="home-page" Primary="true" /><Relation ... /></ContactEntry>
//       <Organization ... /> <EMail Address="..." Rel="..." Primary="true" /> <IMAddress ... /> <PhoneNumber ... />
//       <StructuredPostalAddress ... />        (repeated; each property of the entry part as an attribute)
//     </Contact>
//   </Account>
// A request whose user and password are not the file's (or with no file) fails with GDataRequestException (sign-in:
// WebException, see Service).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Google.GData.Client;

namespace Google.Contacts
{
    /// <summary>
    /// The account of the account file: the configured user and password, its groups and contacts.
    /// </summary>
    internal class GoogleAccount
    {
        #region Constants

        /// <summary>
        /// The environment variable that names the account file.
        /// </summary>
        public const string FileVariable = "DEVICESYNC_GOOGLE_ACCOUNT_FILE";

        #endregion

        #region Fields

        private string path;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty account.
        /// </summary>
        private GoogleAccount()
        {
            Groups = new List<Group>();
            Contacts = new List<Contact>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the configured user name.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the configured password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        public List<Group> Groups { get; private set; }

        /// <summary>
        /// Gets the contacts.
        /// </summary>
        public List<Contact> Contacts { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the account file and signs in.
        /// </summary>
        /// <param name="settings">The settings whose credentials sign in.</param>
        /// <returns>The account.</returns>
        /// <exception cref="GDataRequestException">No account file is set, or the user or password is not the
        /// configured one.</exception>
        public static GoogleAccount Open(RequestSettings settings)
        {
            string file = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                throw new GDataRequestException("No account is set up (" + FileVariable + ").", "503 Service Unavailable");
            }

            GoogleAccount account = new GoogleAccount { path = file };
            ReadElement(XElement.Load(file), account);
            if (account.User != settings.Credentials.Username || account.Password != settings.Credentials.Password)
            {
                throw new GDataRequestException("The user name or password is wrong.", "403 Forbidden");
            }

            return account;
        }

        /// <summary>
        /// Writes the account back to its file.
        /// </summary>
        public void Save()
        {
            ToElement("Account", this).Save(path);
        }

        /// <summary>
        /// Finds the stored contact with the id of the given one.
        /// </summary>
        /// <param name="contact">The contact.</param>
        /// <returns>The stored contact.</returns>
        /// <exception cref="GDataRequestException">The account has no such contact.</exception>
        public Contact Find(Contact contact)
        {
            Contact stored = Contacts.FirstOrDefault(item => item.Id == contact.Id);
            if (stored == null)
            {
                throw new GDataRequestException("The contact does not exist.", "404 Not Found");
            }

            return stored;
        }

        /// <summary>
        /// Gets every property of an entry type, public or not.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The properties.</returns>
        private static PropertyInfo[] Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Writes an entry as an element: text, flags and numbers become attributes, bytes base64, a part a child
        /// element named by the property, a list one child element per item named by the item's type.
        /// </summary>
        /// <param name="name">The element name.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>The element.</returns>
        private static XElement ToElement(string name, object entry)
        {
            XElement element = new XElement(name);
            foreach (PropertyInfo property in Properties(entry.GetType()))
            {
                object value = property.GetValue(entry, null);
                if (value == null)
                {
                    continue;
                }

                if (value is byte[])
                {
                    element.SetAttributeValue(property.Name, Convert.ToBase64String((byte[])value));
                }
                else if (value is string || value is bool || value is int)
                {
                    element.SetAttributeValue(property.Name, value);
                }
                else if (value is IList)
                {
                    foreach (object item in (IList)value)
                    {
                        element.Add(ToElement(item.GetType().Name, item));
                    }
                }
                else
                {
                    element.Add(ToElement(property.Name, value));
                }
            }

            return element;
        }

        /// <summary>
        /// Reads an element written by ToElement into an entry.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="entry">The entry.</param>
        private static void ReadElement(XElement element, object entry)
        {
            foreach (PropertyInfo property in Properties(entry.GetType()))
            {
                XAttribute attribute = element.Attribute(property.Name);
                object value = property.GetValue(entry, null);
                if (attribute != null)
                {
                    property.SetValue(entry, property.PropertyType == typeof(byte[]) ? Convert.FromBase64String(attribute.Value) : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture), null);
                }
                else if (value is IList)
                {
                    Type itemType = property.PropertyType.GetGenericArguments()[0];
                    foreach (XElement child in element.Elements(itemType.Name))
                    {
                        object item = Activator.CreateInstance(itemType);
                        ReadElement(child, item);
                        ((IList)value).Add(item);
                    }
                }
                else if (!property.PropertyType.IsValueType && property.PropertyType != typeof(string) && element.Element(property.Name) != null)
                {
                    if (value == null)
                    {
                        value = Activator.CreateInstance(property.PropertyType);
                        property.SetValue(entry, value, null);
                    }

                    ReadElement(element.Element(property.Name), value);
                }
            }
        }

        #endregion
    }
}
