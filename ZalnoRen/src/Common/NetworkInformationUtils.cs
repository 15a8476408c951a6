/*
 * Turns the phone's current network interface type into the kit's NetworkStatus value;
 * SessionManager calls it on a background thread when a new session starts.
 */
using ZalnoRen.Models;
using System.Windows.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Controls;

namespace ZalnoRen.Common
{
    internal class NetworkInformationUtils
    {
        public static NetworkStatus GetNetworkStatus()
        {
            Debugger.Log("GetNetworkStatus.");

            switch (Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType)
            {
                case NetworkInterfaceType.None:
                    return NetworkStatus.NoNetwork;
                case NetworkInterfaceType.Unknown:
                    return NetworkStatus.Unknown;
                case NetworkInterfaceType.Wireless80211:
                    return NetworkStatus.Wifi;
                // GSM and CDMA both count as a cell network.
                case NetworkInterfaceType.MobileBroadbandGsm:
                    return NetworkStatus.CellNetwork;
                case NetworkInterfaceType.MobileBroadbandCdma:
                    return NetworkStatus.CellNetwork;
                default:
                    // Any other type, such as Ethernet, falls back to whether any network is
                    // available at all.
                    return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkStatus.NetworkAvailable : NetworkStatus.NoNetwork;
            }
        }
    }
}
