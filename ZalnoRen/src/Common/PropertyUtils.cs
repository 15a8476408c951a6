/*
 * Turns named device or user extended properties, or any raw value, into Property name/value pairs
 * whose Value is a string. Both Try methods look the name up and pass a hit to ToProperty; on a
 * miss they set the out value to null and return false.
 */
using System;
using System.Text;
using ZalnoRen.Models;
using Microsoft.Phone.Info;

namespace ZalnoRen.Common
{
    internal class PropertyUtils
    {
        public static bool TryGetDeviceProperty(string propertyName, out Property property)
        {
            object obj;
            if (DeviceExtendedProperties.TryGetValue(propertyName, out obj))
            {
                property = ToProperty(propertyName, obj);
                return true;
            }
            property = null;
            return false;
        }

        public static bool TryGetUserProperty(string propertyName, out Property property)
        {
            object obj;
            if (UserExtendedProperties.TryGetValue(propertyName, out obj))
            {
                property = ToProperty(propertyName, obj);
                return true;
            }
            property = null;
            return false;
        }

        public static Property ToProperty(string propertyName, object obj)
        {
            string val;
            // A null value becomes an empty string rather than a null Value.
            if (obj == null)
            {
                val = string.Empty;
            }
            else if (obj.GetType() == typeof(byte[]))
            {
                // Only an object whose exact type is byte[] takes this branch, and its bytes are
                // decoded as UTF-8 text; every other non-null value goes through Convert.ToString.
                val = new UTF8Encoding().GetString((byte[])obj, 0, ((byte[])obj).Length);
            }
            else
            {
                val = Convert.ToString(obj);
            }
            return new Property { Name = propertyName, Value = val };
        }


    }
}
