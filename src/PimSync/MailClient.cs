/*
 * Loads every contact and contact group from an address book object when constructed, and holds
 * them until disposed. The constructor walks the contacts first, keeping the non-null ones. It
 * then walks the groups and fills each group with the loaded contacts whose EntryID the group
 * lists. Disposal runs once: it disposes the groups, releases the contact and address-book COM
 * objects, and clears both lists.
 */
namespace DeviceSync.PimSync
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.InteropServices;

    using NAddrBookAccessLib;


    public class MailClient : IDisposable
    {
        private bool disposed;

        Collection<INContactItem> contactLists;
        public Collection<INContactItem> ContactList
        {
            get { return contactLists; }
        }

        private string clientName;
        /// <summary>
        /// With a null address book, or one whose LocateToFirstContent returns false, both lists
        /// stay empty and no groups are read.
        /// </summary>
        public MailClient( string clientName, INAddrBook addressBook ) 
        {           
            this.contactLists = new Collection<INContactItem>( );
            this.groupList = new Collection<ContactGroup>( );
            this.clientName = clientName;
            this.addressBook = addressBook;

            INContactItem contact = null;
            
            if ( addressBook != null && addressBook.LocateToFirstContent( ) )
            {
                // GetNextContact fills contact through the ref argument and returns false when
                // there are no more; null contacts are skipped.
                while ( addressBook.GetNextContact( ref contact ) )
                {
                    if ( contact != null )
                    {
                        this.ContactList.Add( contact );
                    }
                }

                // Groups are resolved after all contacts are loaded, because group members are
                // looked up among them.
                this.GetContactGroup( );
            }
        }


        ~MailClient( )
        {
            Dispose( false );
        }


        public string ClientName { get { return this.clientName; } }

        private INAddrBook addressBook;
        public INAddrBook AddressBook { get { return this.addressBook; } }

        private Collection<ContactGroup> groupList;
        public Collection<ContactGroup> GroupList { get { return this.groupList; } }


        /// <summary>
        /// Linear search over the loaded contacts: the first contact with a matching EntryID wins,
        /// and null means no match.
        /// </summary>
        private INContactItem GetContactItem( string entry )
        {
            INContactItem result = null;

            foreach ( INContactItem contact in this.contactLists )
            {
                if ( contact.EntryID == entry )
                {
                    result = contact;
                    break;
                }
            }

            return result;
        }

        private void GetContactGroup( )
        {
            if ( this.addressBook == null )
            {
                return;
            }

            INContactGroup group = null;
            // The address book is repositioned with LocateToFirstContent before walking groups,
            // just as before walking contacts.
            if ( this.addressBook.LocateToFirstContent( ) )
            {
                while ( this.addressBook.GetNextContactGroup( ref group ) )
                {
                    if ( group != null )
                    {
                        ContactGroup contactGroup = new ContactGroup( group );
                        this.GroupList.Add( contactGroup );

                        string[] list = group.GetContacts( );
                        if ( list != null )
                        {
                            foreach ( string entry in list )
                            {
                                // Entries with no loaded contact are dropped: a group listing
                                // three IDs, one of them unknown, ends up with two contacts.
                                INContactItem item = this.GetContactItem( entry );
                                if ( item != null )
                                {
                                    contactGroup.ContactList.Add( item );
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Dispose( )
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing.
        /// </summary>
        private void Dispose( bool disposing )
        {
            if ( !this.disposed )
            {
                foreach ( ContactGroup contactGroup in this.groupList )
                {
                    contactGroup.Dispose( );
                }

                this.GroupList.Clear( );

                foreach ( INContactItem contact in this.ContactList )
                {
                    // Only COM objects are released; FinalReleaseComObject drops all runtime
                    // references to each one at once.
                    if (Marshal.IsComObject(contact))
                    {
                        Marshal.FinalReleaseComObject( contact );
                    }
                }

                this.ContactList.Clear( );

                if ( this.addressBook != null )
                {
                    if (Marshal.IsComObject(this.addressBook))
                    {
                        Marshal.FinalReleaseComObject( this.addressBook );
                    }
                    // The field is cleared so the released address book is no longer reachable
                    // through AddressBook.
                    this.addressBook = null;
                }

                this.disposed = true;
            }
        }
    }
}
