/*
 * Sends one device-info analytics record to the master service with the operating system, device
 * name, advertising identifier and the default Java locale. SendInfo asks Unity for the
 * advertising identifier asynchronously, and the callback sends the record. If the request is
 * refused up front, the record is sent at once with an empty identifier.
 */
using Ninject;
using UnityEngine;

namespace Analytics.Events
{
    public class DeviceInfoEventSender : AnalyticsEventSender
    {
        public DeviceInfoEventSender(IKernel kernel) : base(kernel)
        {
        }

        public void SendInfo()
        {
            var rqAdvertisingIdAsync = Application.RequestAdvertisingIdentifierAsync((advertisingId, trackingEnabled, errorMsg) =>
            {
                // The identifier is passed on only when it is not empty. Otherwise the same record
                // goes out with an empty identifier slot.
                if (!advertisingId.Equals(string.Empty))
                {
                    NetworkManager.Client.MasterService.SendBraredexAnaliticsData(SystemInfo.operatingSystem, SystemInfo.deviceName, advertisingId, string.Empty, string.Empty, GetLanguage());
                }
                else
                {
                    NetworkManager.Client.MasterService.SendBraredexAnaliticsData(SystemInfo.operatingSystem, SystemInfo.deviceName, string.Empty, string.Empty, string.Empty, GetLanguage());
                }
            });
            
            // A false result means the request did not start, so the record is sent here without
            // an identifier.
            if (!rqAdvertisingIdAsync)
            {
                NetworkManager.Client.MasterService.SendBraredexAnaliticsData(SystemInfo.operatingSystem, SystemInfo.deviceName, string.Empty, string.Empty, string.Empty, GetLanguage());
            }
            
        }
        
        /// <summary>
        /// Calls java.util.Locale.getDefault().toString() through the Unity Android bridge. Any
        /// exception yields the literal "Error" instead of a locale string.
        /// </summary>
        static string GetLanguage()
        {
            try
            {
                
                var locale = new AndroidJavaClass("java.util.Locale");
                
                var javaLocale = locale.CallStatic<AndroidJavaObject>("getDefault");
                
                var lang = javaLocale.Call<string>("toString");
                
                
                
                return lang;
            }
            catch (System.Exception)
            {
                return "Error";
            }
        }
    }
}
