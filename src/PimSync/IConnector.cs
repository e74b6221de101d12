/*
 * Contracts for a contact store connector, the logger it can take, and a per-contact callback. A
 * connector is connected, then read as raw contacts, either fully or as metadata only. It is
 * written by entry id through add, update and delete.
 */
using DesktopClientLib.Services;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace DeviceSync.PimSync
{
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public interface IConnectorLogger
    {
        void LogInformation(string message);
        void LogException(string message, System.Exception exp);
    }

    public interface IConnector
    {
        void SetLogger(IConnectorLogger logger);
        string FriendlyName
        {
            get;
        }
        bool Connect();
        void Dispose();

        string AccountName
        {
            get;
        }
        string AccountType
        {
            get;
        }

        ICollection<PSRawContact> GetContactDataSet(IContactProcessorCallback callback, bool isMetadataOnly);
        PSRawContact GetContact(string entryId);
        int CountOfContacts
        {
            get;
        }

        bool TestAvailability();
        /// <summary>
        /// In MAPIConnector the returned long is the entry's last modification time in
        /// milliseconds, or 0 on failure.
        /// </summary>
        long UpdateContact(PSRawContact rawContact, string entryId, bool isFully);

        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        long AddContact(PSRawContact rawContact, out string entryId);
        bool DeleteContact(string entryId);
    }

    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public interface IContactProcessorCallback
    {
        bool OnNewContact(PSRawContact contact);
    }
}
