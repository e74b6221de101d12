// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the place where the
// host plugs in its factories.
using System;

namespace SyncLibrary.Framework
{
    /// <summary>
    /// Gives the engine the services (factories) of the host.
    /// </summary>
    public abstract class ServiceLocator
    {
        #region Methods

        /// <summary>
        /// Gets the service of the given type, or null when the host has none.
        /// </summary>
        /// <param name="serviceType">The type of the service.</param>
        /// <returns>The service, or null.</returns>
        public abstract object GetClientService(Type serviceType);

        #endregion Methods
    }
}
