// Stand-in for the client library of the online contacts service (not served): queries, feed addresses and the
// contact-entry parts (nickname, web sites, relations, group membership). Feed addresses are local names
// ("account:USER/contacts", "account:USER/groups"); no network is used.
using System;
using System.Collections.Generic;

namespace Google.GData.Contacts
{
    /// <summary>
    /// A query on the contacts feed.
    /// </summary>
    public class ContactsQuery
    {
        #region Constructors

        /// <summary>
        /// Creates a query on a feed.
        /// </summary>
        /// <param name="uri">The feed address.</param>
        public ContactsQuery(string uri)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the id of the group whose members are asked for (null: all contacts).
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Gets or sets the most entries to give (0: all).
        /// </summary>
        public int NumberToRetrieve { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gives the address of a user's contacts feed.
        /// </summary>
        /// <param name="user">The user name.</param>
        /// <returns>The address.</returns>
        public static string CreateContactsUri(string user)
        {
            return "account:" + Uri.EscapeDataString(user) + "/contacts";
        }

        #endregion
    }

    /// <summary>
    /// A query on the groups feed.
    /// </summary>
    public static class GroupsQuery
    {
        /// <summary>
        /// Gives the address of a user's groups feed.
        /// </summary>
        /// <param name="user">The user name.</param>
        /// <returns>The address.</returns>
        public static string CreateGroupsUri(string user)
        {
            return "account:" + Uri.EscapeDataString(user) + "/groups";
        }
    }

    /// <summary>
    /// The contact-specific parts of a contact entry.
    /// </summary>
    public class ContactEntry
    {
        #region Constructors

        /// <summary>
        /// Creates an empty entry.
        /// </summary>
        public ContactEntry()
        {
            Websites = new List<Website>();
            Relations = new List<Relation>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the nickname.
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// Gets the web sites.
        /// </summary>
        public List<Website> Websites { get; private set; }

        /// <summary>
        /// Gets the relations.
        /// </summary>
        public List<Relation> Relations { get; private set; }

        #endregion
    }

    /// <summary>
    /// A contact's membership of a group.
    /// </summary>
    public class GroupMembership
    {
        /// <summary>
        /// Gets or sets the group's id.
        /// </summary>
        public string HRef { get; set; }
    }

    /// <summary>
    /// A web site.
    /// </summary>
    public class Website
    {
        /// <summary>Gets or sets the address.</summary>
        public string Href { get; set; }

        /// <summary>Gets or sets the custom label.</summary>
        public string Label { get; set; }

        /// <summary>Gets or sets the kind.</summary>
        public string Rel { get; set; }

        /// <summary>Gets or sets whether it is the primary one.</summary>
        public bool Primary { get; set; }
    }

    /// <summary>
    /// A relation (a person's name and how they relate).
    /// </summary>
    public class Relation
    {
        /// <summary>Gets or sets the custom label.</summary>
        public string Label { get; set; }

        /// <summary>Gets or sets the kind.</summary>
        public string Rel { get; set; }

        /// <summary>Gets or sets the person's name.</summary>
        public string Value { get; set; }
    }
}
