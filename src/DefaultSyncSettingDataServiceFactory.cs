/*
 * Builds the setting service for a device from its DeviceId; a null device throws
 * ArgumentNullException before any service is made.
 */
using System;
using Nero.DeviceManagerLibrary;

namespace DeviceSync
{
    public class DefaultSyncSettingDataServiceFactory : ISyncSettingDataServiceFactory
    {
        public ISyncSettingDataService Create(DeviceItem deviceItem)
        {
            if(deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            return new SyncSettingDataService(deviceItem.DeviceId);
        }

    }
}
