// Stand-in for the Windows address-book COM server that Outlook and Outlook Express keep (not in this repo): the
// file that holds the address book. It is the XML file named by the environment variable
// DEVICESYNC_ADDRESSBOOK_FILE, read on every call and written on every change:
//   <AddressBook>
//     <Client Name="Microsoft Outlook">                  (or "Outlook Express"; one element per account)
//       <Group DisplayName="Family"><Member EntryID="..."/></Group>
//       <Contact EntryID="..." LastModificationTime="2024-05-01T10:00:00.000Z" NickName="..." Note="..."
//                NoteRTF="..." Picture="(base64)">
//         <StructuredName sDisplayName="..." sGivenName="..." .../>   <Organization sCompany="..." .../>
//         <Email sEmailAddr="..." sLabel="..." bIsPrimary="1"/>       (repeated; the same for Website,
//         StructuredPostal, Event, Phone, IM and Relation, with the fields of their _tag structs as attributes)
//       </Contact>
//     </Client>
//   </AddressBook>
// A missing file is an address book with no accounts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace NAddrBookAccessLib
{
    /// <summary>
    /// Reads and writes the address-book file.
    /// </summary>
    internal static class AddressBookFile
    {
        #region Constants

        /// <summary>
        /// The environment variable that names the address-book file.
        /// </summary>
        public const string FileVariable = "DEVICESYNC_ADDRESSBOOK_FILE";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the path of the address-book file, read from the environment each time.
        /// </summary>
        public static string FilePath
        {
            get { return Environment.GetEnvironmentVariable(FileVariable); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the file; a missing file gives an empty address book.
        /// </summary>
        /// <returns>The document.</returns>
        public static XDocument Load()
        {
            string path = FilePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new XDocument(new XElement("AddressBook"));
            }

            return XDocument.Load(path);
        }

        /// <summary>
        /// Writes the document to the file.
        /// </summary>
        /// <param name="document">The document.</param>
        public static void Save(XDocument document)
        {
            document.Save(FilePath);
        }

        /// <summary>
        /// Finds the element of one mail client.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="clientName">The client name.</param>
        /// <returns>The element, or null.</returns>
        public static XElement FindClient(XDocument document, string clientName)
        {
            return document.Root.Elements("Client").FirstOrDefault(client => (string)client.Attribute("Name") == clientName);
        }

        /// <summary>
        /// Finds the element of one contact of a mail client.
        /// </summary>
        /// <param name="client">The client element.</param>
        /// <param name="entryId">The entry id.</param>
        /// <returns>The element, or null.</returns>
        public static XElement FindContact(XElement client, string entryId)
        {
            return client.Elements("Contact").FirstOrDefault(contact => (string)contact.Attribute("EntryID") == entryId);
        }

        /// <summary>
        /// Writes a record (its public fields) as an element: text, numbers and times become attributes, bytes
        /// become base64, structs become a child element and arrays one child element per item.
        /// </summary>
        /// <param name="name">The element name.</param>
        /// <param name="record">The record.</param>
        /// <returns>The element.</returns>
        public static XElement ToElement(string name, object record)
        {
            XElement element = new XElement(name);
            foreach (FieldInfo field in record.GetType().GetFields())
            {
                object value = field.GetValue(record);
                if (value == null)
                {
                    continue;
                }

                if (value is byte[])
                {
                    element.SetAttributeValue(field.Name, Convert.ToBase64String((byte[])value));
                }
                else if (value is Array)
                {
                    foreach (object item in (Array)value)
                    {
                        element.Add(ToElement(field.Name, item));
                    }
                }
                else if (value is string || value is int || value is DateTime)
                {
                    element.SetAttributeValue(field.Name, value);
                }
                else
                {
                    element.Add(ToElement(field.Name, value));
                }
            }

            return element;
        }

        /// <summary>
        /// Reads a record written by ToElement; an array with no items stays null.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="type">The record type.</param>
        /// <returns>The record (boxed, for a struct).</returns>
        public static object FromElement(XElement element, Type type)
        {
            object record = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields())
            {
                Type fieldType = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
                XAttribute attribute = element.Attribute(field.Name);
                if (fieldType == typeof(byte[]))
                {
                    if (attribute != null)
                    {
                        field.SetValue(record, Convert.FromBase64String(attribute.Value));
                    }
                }
                else if (fieldType.IsArray)
                {
                    List<XElement> children = element.Elements(field.Name).ToList();
                    if (children.Count > 0)
                    {
                        Array items = Array.CreateInstance(fieldType.GetElementType(), children.Count);
                        for (int i = 0; i < children.Count; i++)
                        {
                            items.SetValue(FromElement(children[i], fieldType.GetElementType()), i);
                        }

                        field.SetValue(record, items);
                    }
                }
                else if (fieldType == typeof(string))
                {
                    field.SetValue(record, (string)attribute);
                }
                else if (fieldType == typeof(int))
                {
                    field.SetValue(record, attribute == null ? 0 : XmlConvert.ToInt32(attribute.Value));
                }
                else if (fieldType == typeof(DateTime))
                {
                    field.SetValue(record, attribute == null ? default(DateTime) : XmlConvert.ToDateTime(attribute.Value, XmlDateTimeSerializationMode.RoundtripKind));
                }
                else if (element.Element(field.Name) != null)
                {
                    field.SetValue(record, FromElement(element.Element(field.Name), fieldType));
                }
            }

            return record;
        }

        #endregion
    }

    /// <summary>
    /// A contact as the file holds it; a field that is not set is null.
    /// </summary>
    internal class ContactRecord
    {
        public string EntryID;
        public DateTime LastModificationTime;
        public _tagStructuredName? StructuredName;
        public _tagOrganization? Organization;
        public _tagEmail[] Email;
        public _tagWebsite[] Website;
        public _tagStructuredPostal[] StructuredPostal;
        public _tagEvent[] Event;
        public _tagPhone[] Phone;
        public _tagIM[] IM;
        public _tagRelation[] Relation;
        public string NickName;
        public string Note;
        public string NoteRTF;
        public byte[] Picture;

        /// <summary>
        /// Gives the time of a write that follows one made at the given time: now (whole milliseconds, UTC), but
        /// always at least a millisecond later.
        /// </summary>
        /// <param name="previous">The time of the previous write.</param>
        /// <returns>The new time.</returns>
        public static DateTime NextModificationTime(DateTime previous)
        {
            DateTime now = DateTime.UtcNow;
            now = new DateTime(now.Ticks - (now.Ticks % TimeSpan.TicksPerMillisecond), DateTimeKind.Utc);
            return now > previous ? now : previous.AddMilliseconds(1);
        }
    }
}
