using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using General.Utils;
using PacketTypes;
using PacketTypes.Packets;
using PacketTypes.Packets.Other;

namespace General.OnlineGameClasses
{
    public class NetworkManager
    {
        private HttpWebRequest IPreq;
        private Timer _idleTimer;

        // This is for the general connection
        Socket connection;
        SocketAsyncEventArgs SendArgs, ReceiveArgs;

        // Events
        #region Events
        public event PacketReceivedEvent PacketReceived;
        public event NetworkErrorEvent NetworkError;
        public event ConnectedEvent Connected;
        #endregion

        public NetworkManager()
        {
            PacketParser.ParseFailed += new ParseFailedEvent(PacketParser_ParseFailed);
        }
        void PacketParser_ParseFailed(string sign, Exception exception)
        {
            System.Diagnostics.Debugger.Break();
        }

        public void Connect()
        {
            if(connection != null && connection.Connected)
                return; 
            
            IPreq = (HttpWebRequest) WebRequest.Create("https://gameservers.example/servers/");
            IPreq.BeginGetResponse(IPcallback, null);
        }

        public void ConnectToLastServer()
        {
            SocketConnect(AppSettings.LastServerIP, 2043);
        }

        void IPcallback(IAsyncResult ar)
        {
            HttpWebResponse IPres = null;
            try
            {
                IPres = (HttpWebResponse) IPreq.EndGetResponse(ar);
            }
            catch
            {
            }
            string[] IPs = null;
            if (IPres != null)
            {
                using (Stream str = IPres.GetResponseStream())
                {
                    try
                    {
                        byte[] HTMLBuffer = new byte[str.Length];
                        str.Read(HTMLBuffer, 0, HTMLBuffer.Length);
                        string HTML = Encoding.UTF8.GetString(HTMLBuffer, 0, HTMLBuffer.Length);
                        int i = HTML.IndexOf("game server ips:", StringComparison.Ordinal);
                        int j = HTML.IndexOf(":game server ips", StringComparison.Ordinal);
                        HTML = HTML.Substring(i + 16, j - i - 16);
                        IPs = HTML.Split('_');
                    }
                    catch
                    {
                    }
                }
            }
            if (IPs != null && IPs.Length > 0)
            {
                var IP = IPs[DateTime.Now.Millisecond % IPs.Length];
                AppSettings.LastServerIP = IP;
                SocketConnect(IP, 2043);
            }
            else
            {
                ConnectToLastServer();
            }
        }

        void SocketConnect(string IP, int Port)
        {
            // First we release the previous connection, then we create the socket and the event arguments
            Disconnect();
            connection = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) {NoDelay = true};
            SendArgs = new SocketAsyncEventArgs();
            ReceiveArgs = new SocketAsyncEventArgs();

            // Then we hook the events and assign values to the SocketEventArgs
            SendArgs.Completed -= args_Completed;
            ReceiveArgs.Completed -= args_Completed;

            SendArgs.Completed += args_Completed;
            ReceiveArgs.Completed += args_Completed;

            SendArgs.RemoteEndPoint = new IPEndPoint(IPAddress.Parse(IP), Port);
            ReceiveArgs.RemoteEndPoint = new IPEndPoint(IPAddress.Parse(IP), Port);

            // Finally, connect
            if (!connection.ConnectAsync(SendArgs)) args_Completed(this, SendArgs); // This is the same for window phone and windows forms

            // If using a windows phone, the Connected event of the socket doesn't do anything.
            // Instead we'll check if the connection actually worked by checking for an exception
            // and up it all into a "OnConnected" event to let the rest of the game know for sure
        }


        // This is used to close the connection
        public void Disconnect()
        {
            if(connection == null)
                return;
            if (_idleTimer != null)
                _idleTimer.Dispose();
            
            // Unhook all the events
            SendArgs.Completed -= args_Completed;
            ReceiveArgs.Completed -= args_Completed;

            // Null them out; no send or packet of this connection is in progress any more
            SendArgs = null;
            ReceiveArgs = null;
            isSending = false;
            needToListen = 0;

            // Disconnect the socket (if it was connected) and close it
            if (connection.Connected) connection.Shutdown(SocketShutdown.Both);
            connection.Close();

            // set to null
            connection = null;
        }

        #region Events
        // This method is an event handler of the "Completed" event in the SocketAsyncEventArgs
        private void args_Completed(object sender, SocketAsyncEventArgs e)
        {
            // First we check if it completed successfully
            if (e.SocketError == SocketError.Success)
            {
                // The OPERATION completed
                switch (e.LastOperation)
                {
                    case SocketAsyncOperation.Accept:
                        break;
                    case SocketAsyncOperation.Disconnect:
                        break;
                    case SocketAsyncOperation.Connect:
                        OnConnected(connection.Connected);
                        StartListening(2);

                        StartIdleTimer();

                        SendQueuePacket();
                        break;
                    case SocketAsyncOperation.Receive:
                    {
                        if(receiveBuffer.Length == 0 || e.BytesTransferred == 0) // Nothing received: the connection was closed
                        {

                        }
                        else if (needToListen <= 0) // Initial receive (packet header)
                        {
                            needToListen = (receiveBuffer[0] << 8) + receiveBuffer[1];
                            if (needToListen == 0) // No packet: an empty one, listen for the next
                            {
                                StartListening(2);
                                break;
                            }
                            StartListening(needToListen);
                        }
                        else // Not an initial receive (the packet)
                        {
                            needToListen -= e.BytesTransferred;
                            if (needToListen <= 0) // We're done listening for that packet, go back to listening for packet length
                            {
                                OnPacketReceived(PacketParser.Parse(receiveBuffer));
                                StartListening(2);
                            }
                            else // We need to keep listening until needToListen is <= 0
                            {
                                ContinueListening(e.Offset + e.BytesTransferred, needToListen);
                            }
                        }
                        break;
                    }
                    case SocketAsyncOperation.Send:
                        isSending = false;
                        SendQueuePacket();
                        // Don't do anything since we don't need to tell *anyone* that a packet was sent (we assume)
                        break;
                    case SocketAsyncOperation.None:
                        isSending = false;
                        SendQueuePacket();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                if (e.LastOperation == SocketAsyncOperation.Connect) OnConnected(false);
                OnNetworkError(e.SocketError);
                return;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SendQueuePacket()
        {
            if (_packetQueue.Count > 0)
            {
                var packet = _packetQueue.First();
                try
                {
                    _packetQueue.Remove(packet);
                    Send(packet);
                }
                catch (Exception)
                {
                    _packetQueue.Insert(0, packet);
                    OnNetworkError(SocketError.SocketError);
                }
            }
        }

        private void StartIdleTimer()
        {
            _idleTimer = new Timer(SendIdlePacket, null, TimeSpan.FromSeconds(35), TimeSpan.FromSeconds(35));
        }
        private void SendIdlePacket(object state)
        {
            Send(new IdlePacket());
        }
        #endregion

        #region Recieve
        private void StartListening(int size)
        {
            receiveBuffer = new byte[size];
            ReceiveArgs.SetBuffer(receiveBuffer, 0, size);
            if (!connection.ReceiveAsync(ReceiveArgs)) args_Completed(this, ReceiveArgs);
        }

        private void ContinueListening(int offset, int size)
        {
            ReceiveArgs.SetBuffer(receiveBuffer, offset, size);
            if (!connection.ReceiveAsync(ReceiveArgs)) args_Completed(this, ReceiveArgs);
        }
        #endregion

        #region Send

        bool isSending;
        byte[] receiveBuffer;
        int needToListen;

        private readonly System.Collections.Generic.List<Packet> _packetQueue =
            new System.Collections.Generic.List<Packet>();

        // This method will send an array of bytes that represent a packet, usually made by calling Packet.Build.
        // The game, the idle timer and send completions call it from different threads, so it runs one call at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Send(Packet packet)
        {
            if (!isSending && isConnected)
            {
                byte[] packetBytes = packet.Build();

                var size = packetBytes.Length;

                packetBytes = new[] { (byte)((size >> 8) % 256), (byte)(size % 256) }.Concat(packetBytes).ToArray();

                // Set the buffer of the SocketEventArg to the bytes of the packet so it can be sent
                SendArgs.SetBuffer(packetBytes, 0, packetBytes.Length);
                // Then we send the buffer
                isSending = true;
                if (!connection.SendAsync(SendArgs)) args_Completed(this, SendArgs);
            }
            else
            {
                _packetQueue.Add(packet);
                if (!isConnected)
                {
                    OnNetworkError(SocketError.ConnectionAborted);
                }
            }
        }
        #endregion

        public bool isConnected
        {
            get
            {
                if (connection == null)
                    return false;
                return connection.Connected;
            }
        }

        private void OnNetworkError(SocketError error)
        {
            if (NetworkError != null)
                NetworkError(error);
        }

        private void OnPacketReceived(Packet packet)
        {
            if(packet == null)
                return;
            if (PacketReceived != null)
                PacketReceived(packet);
        }

        private void OnConnected(bool isSuccessfully)
        {
            if (Connected != null)
                Connected(isSuccessfully);
        }
    }
}
