/*
 * Contract that makes a setting service for a given device item.
 */
using Nero.DeviceManagerLibrary;

namespace DeviceSync
{
    public interface ISyncSettingDataServiceFactory
    {
       ISyncSettingDataService Create(DeviceItem deviceItem);
    }
}
