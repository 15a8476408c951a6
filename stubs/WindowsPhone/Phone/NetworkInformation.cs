// Part of the plain stand-in of the Windows Phone platform: the phone's network interface, following this machine's network.
using System.Linq;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None = 0,
        Unknown = 1,
        Ethernet = 6,
        Wireless80211 = 71,
        MobileBroadbandGsm = 145,
        MobileBroadbandCdma = 146
    }

    public class NetworkInterface
    {
        // The type of the first interface that is up, other than loopback; None when there is none.
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                var nic = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                    && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);
                if (nic == null)
                    return NetworkInterfaceType.None;
                switch (nic.NetworkInterfaceType)
                {
                    case System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211: return NetworkInterfaceType.Wireless80211;
                    case System.Net.NetworkInformation.NetworkInterfaceType.Ethernet: return NetworkInterfaceType.Ethernet;
                    default: return NetworkInterfaceType.Unknown;
                }
            }
        }
    }
}
