/*
 * Keeps one ServiceClient per device Uri in a static dictionary and hands it out only after an
 * alive check on it succeeds. Null is returned when creating the client or the check throws
 * ServiceClientException.
 */
using DesktopClientLib.ServiceHttpClient;
using DesktopClientLib.Services;
using System;
using System.Collections.Generic;

namespace DeviceSync
{
    public static class DeviceExtensions
    {
        /// <summary>
        /// Entries are added on first request for a Uri and never removed here.
        /// </summary>
        private static Dictionary<Uri, ServiceClient> serviceClients = new Dictionary<Uri, ServiceClient>();
        public static ServiceClient GetServiceClient(this Uri deviceUri)
        {
            if (deviceUri == null)
            {
                throw new ArgumentNullException("deviceUri");
            }

            ServiceClient client = null;
            try
            {
                if (serviceClients.ContainsKey(deviceUri))
                {
                    client = serviceClients[deviceUri];
                }
                else
                {
                    // If this constructor throws ServiceClientException, nothing is cached and
                    // null is returned.
                    client = new ServiceClient(deviceUri);
                    serviceClients.Add(deviceUri, client);
                }
            }
            catch (ServiceClientException)
            {
                return null;
            }

            try
            {
                // A failure here returns null but leaves the client cached, so the next call
                // reuses it and checks again.
                DiverseService.alive(client, (OnReadyStateChangeListener)null);
            }
            catch (ServiceClientException)
            {
                return null;
            }

            return client;

        }
    }
}
