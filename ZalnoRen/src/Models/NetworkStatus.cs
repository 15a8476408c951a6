/*
 * Kinds of network connection with fixed integer values; Unknown is -1 and NoNetwork is 0.
 */
namespace ZalnoRen.Models
{
    enum NetworkStatus
    {
        Unknown = -1,
        NoNetwork = 0,
        NetworkAvailable = 1,
        Wifi = 2,
        CellNetwork = 3,
        CellEdgeNetwork = 4,
        Cell3GNetwork = 5,
        Cell4GNetwork = 6
    }
}
