/*
 * Asks a device, through a new ServiceClient built from its URL on each call, whether its storage
 * reports a mounted state and whether a path names an existing file there.
 */
namespace DeviceSync
{
	using System;
	using System.Diagnostics;
	using DesktopClientLib.ServiceHttpClient;
	using DesktopClientLib.Services;
    using Olymp.DeviceOperations;
    using Nero.DeviceManagerLibrary;
    using DesktopClientLib;

	public static class DeviceAccessHelper
	{
		private const string LowerCaseMounted = "mounted";

		public static bool IsDeviceMounted(Uri deviceUrl)
		{
			// Stays empty if the query fails, so the method then returns false.
			string storageState = String.Empty;
			if (deviceUrl == null)
				throw new ArgumentNullException("deviceUrl");
			ServiceClient client = new ServiceClient(deviceUrl);
			if (client == null)
				throw new InvalidOperationException("client");
			try
			{
				EnvironmentInfo envInfo = DesktopClientLib.Services.FileService.getEnvironmentInfo(client);
				storageState = envInfo.storageState;
			}
			catch (ServiceClientException ex)
			{
                // The service error is logged and not rethrown.
                Trace.TraceInformation("Failed in getEnvironmentInfo(): " + ex.Message);
			}

			// Case is ignored, so "Mounted" or "MOUNTED" also count as mounted.
			return string.Equals(storageState, LowerCaseMounted, StringComparison.OrdinalIgnoreCase);
		}

        public static bool IsFileExistOnDevice(Uri deviceUrl, string deviceFilePath)
        {
            if (deviceUrl == null)
                throw new ArgumentNullException("deviceUrl");

            ServiceClient client = new ServiceClient(deviceUrl);
            if (client == null)
                throw new InvalidOperationException("client");

            // Unlike IsDeviceMounted, service errors here reach the caller.
            DesktopClientLib.Services.FileAttributes attributes = DesktopClientLib.Services.FileService.getFileAttibutes(client, deviceFilePath);

            // A null result, a directory or a missing path all return false.
            if (attributes != null && attributes.isFile && attributes.isExists)
                return true;
            
            return false;
        }
	}
}
