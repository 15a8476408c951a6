/*
 * Callback signatures for the network layer: connection result, each received packet, socket
 * errors.
 */
using System.Net.Sockets;
using PacketTypes.Packets;

namespace General.OnlineGameClasses
{
    public delegate void ConnectedEvent(bool isSuccessfully);
    public delegate void PacketReceivedEvent(Packet packet);
    public delegate void NetworkErrorEvent(SocketError error);
}
