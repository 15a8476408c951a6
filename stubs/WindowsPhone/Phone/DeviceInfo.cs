// Part of the plain stand-in of the Windows Phone platform: device and user properties, taken from this machine (PHONE_DEVICE varies the device id).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>
        {
            { "DeviceUniqueId", SHA1.HashData(Encoding.UTF8.GetBytes(ReadOr("/etc/machine-id", Environment.MachineName) + Environment.GetEnvironmentVariable("PHONE_DEVICE"))) },
            { "DeviceManufacturer", ReadOr("/sys/class/dmi/id/sys_vendor", "Unknown") },
            { "DeviceName", ReadOr("/sys/class/dmi/id/product_name", Environment.MachineName) }
        };

        public static object GetValue(string propertyName)
        {
            return values.TryGetValue(propertyName, out var v) ? v : throw new ArgumentOutOfRangeException(nameof(propertyName));
        }

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            return values.TryGetValue(propertyName, out propertyValue);
        }

        private static string ReadOr(string path, string fallback)
        {
            try
            {
                string s = File.ReadAllText(path).Trim();
                return s.Length > 0 ? s : fallback;
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }

    // No Microsoft account here, so there is no anonymous id (ANID).
    public static class UserExtendedProperties
    {
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            return false;
        }
    }
}
