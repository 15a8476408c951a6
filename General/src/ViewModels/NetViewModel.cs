/*
 * Base for screens that talk to the game server through the shared NetworkManager. Activate
 * subscribes the active screen to connect, error and packet events and starts a connection. A
 * successful connect sends a HelloPacket with the player's nick, device ID and UI language.
 * Incoming chat reaches the Chat log through onChatMessage, which subclasses call from their
 * packet handler. Deactivate removes the handlers, so only one instance listens at a time.
 * Property notifications are posted through a static dispatcher that Activate sets.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Threading;
using ZalnoRen;
using General.LangRes;
using General.OnlineGameClasses;
using General.Utils;
using PacketTypes.Packets;
using PacketTypes.Packets.Authorization;
using PacketTypes.Packets.InGame;
using PacketTypes.Packets.Other;

namespace General.ViewModels {
    public abstract class NetViewModel : INotifyPropertyChanged {
        /// <summary>
        /// Static, so it is shared by every view model; the last Activate call sets it.
        /// </summary>
        protected static Dispatcher dispatcher;
        /// <summary>
        /// The single view model that currently holds the network event subscriptions.
        /// </summary>
        public static NetViewModel ActivatedVM;
        protected readonly NetworkManager _netManager = App.NetworkManager;
        private string _chat,_state = "";
        private bool _connected;

        public bool IsActive { get { return ActivatedVM == this; } }

        public string Chat {
            get { return _chat; }
            set {
                if (_chat == value) return;
                _chat = value;
                // Trims from the front, a whole line at a time, until the log fits in 1024 chars.
                // For example, 1030 chars with the first '\n' at index 20 lose 21 chars and become
                // 1009. A log with no newline loses 10 chars per pass.
                while (_chat.Length > 1024) {
                    int pos = _chat.IndexOf('\n');
                    if (pos != -1) _chat = _chat.Substring(pos + 1);
                    else _chat = _chat.Substring(10);
                }
                OnPropertyChanged("Chat");
            }
        }

        public string State { get { return _state; } set { _state = value;OnPropertyChanged("State"); } }

        public bool Connected {
            get { return _connected; }
            set { _connected = value;OnPropertyChanged("Connected"); }
        }

        public string PlayerNick {
            get { return AppSettings.PlayerNick; }
            set {
                var newNick = value.Trim();
                // Nicks shorter than 3 chars after trimming are ignored without notice, so the
                // stored nick keeps its old value.
                if(newNick.Length<3) return;
                if (newNick.Length > 16) newNick = newNick.Substring(0,16);
                AppSettings.PlayerNick = newNick;
                OnPropertyChanged("PlayerNick");
                // The server is told only while connected; otherwise the new nick reaches it in
                // the next HelloPacket.
                if (_netManager.isConnected) {
                    var changePacket = new ChangeNickPacket() { NewNick = AppSettings.PlayerNick };
                    _netManager.Send(changePacket);
                }
            }
        }

        #region Events

        private PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                var oldValue = _propertyChanged;
                PropertyChangedEventHandler tempValue;
                // This is a lock-free swap of the delegate. If another thread replaced
                // _propertyChanged after it was read, CompareExchange returns that newer value and
                // the loop retries with it.
                do {
                    tempValue = oldValue;
                    var newValue = (PropertyChangedEventHandler)Delegate.Combine(tempValue, value);
                    oldValue = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newValue, tempValue);
                } while (oldValue != tempValue);
            }
            remove {
                var oldValue = _propertyChanged;
                PropertyChangedEventHandler tempValue;
                do {
                    tempValue = oldValue;
                    var newValue = (PropertyChangedEventHandler)Delegate.Remove(tempValue, value);
                    oldValue = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newValue, tempValue);
                } while (oldValue != tempValue);
            }
        }

        #endregion

        protected void OnPropertyChanged(string propertyName) {
            // Notifications are dropped until Activate has set a dispatcher. Handlers always run
            // through BeginInvoke on that dispatcher, so setters may be called from network
            // threads.
            if (_propertyChanged != null)
                if (dispatcher != null) dispatcher.BeginInvoke(() => _propertyChanged(this, new PropertyChangedEventArgs(propertyName)));
        }

        protected abstract void NetManagerPacketReceived(Packet packet);

        protected void onChatMessage(MessagePacket packet) {
            // A message with no sender is shown as a popup and not added to the chat log.
            if (string.IsNullOrEmpty(packet.Sender)) {
                dispatcher.BeginInvoke(() => MessageBox.Show(packet.Message));
                return;
            }
            // Appended on the UI thread, as the player's own messages are, so that neither line is lost.
            dispatcher.BeginInvoke(() => Chat += packet.Sender + ": " + packet.Message + "\n");
        }

        public void SendChatMessage(string text) {
            if (string.IsNullOrEmpty(text.Trim())) return;
            // The server gets the trimmed text, while the local echo appends the text as typed.
            var packet = new MessagePacket() { Message = text.Trim(), Sender = PlayerNick };
            _netManager.Send(packet);
            Chat += PlayerNick + ": " + text + "\n";
        }

        public void Connect() {
            if (_netManager.isConnected)
            {
                Connected = true;
                return;
            }
            // Connected stays false until the Connected callback reports the result.
            State = Lang.Connecting;
            Connected = false;
            _netManager.Connect();
        }

        public void Disconnect() {
            if (!_netManager.isConnected)
                return;
            _netManager.Disconnect();
            // This also drops the event subscriptions and clears the chat log.
            Deactivate();
        }

        public virtual void Activate(Dispatcher d) {
            dispatcher = d;
            // Deactivating the previous holder first also covers re-activating the same instance,
            // so handlers are never added twice.
            if (ActivatedVM != null) ActivatedVM.Deactivate();
            ActivatedVM = this;

            _netManager.Connected += _netManager_Connected;
            _netManager.NetworkError += _netManager_NetworkError;
            _netManager.PacketReceived += NetManagerPacketReceived;

            if (!_netManager.isConnected) Connect(); 
        }

        public virtual void Deactivate() {
            ActivatedVM = null;
            _netManager.Connected -= _netManager_Connected;
            _netManager.NetworkError -= _netManager_NetworkError;
            _netManager.PacketReceived -= NetManagerPacketReceived;
            // This writes the field directly, so no Chat change notification is raised.
            _chat = "";
        }

        protected void _netManager_NetworkError(SocketError error)
        {
            // Errors are ignored while not marked connected. A failed first connect is handled in
            // _netManager_Connected instead.
            if(!Connected)return;

            Connected = _netManager.isConnected;
            switch (error)
            {
                case SocketError.OperationAborted:
                case SocketError.ConnectionAborted:
                    // Aborted operations go to RestoreConnection, which does nothing unless a
                    // subclass overrides it.
                    RestoreConnection();
                    break;
                default:
                    if (!_netManager.isConnected)
                    {
                        dispatcher.BeginInvoke(()=>MessageBox.Show("Network Error."));
                        // The logging call is wrapped so that a failure there cannot stop the
                        // return to the main page.
                        try { Api.LogError("Network Error: " + error, new System.Exception(error.ToString())); } catch { }
                        General.GameClasses.Game.IsOnline = false;
                        App.GotoMainPage();
                    }
                    break;
            }
            
        }

        protected void SayHello()
        {
            var packet = new HelloPacket()
                {
                    PlayerName = AppSettings.PlayerNick,
                    DeviceID = genUtils.DeviceID,
                    Language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                };
            _netManager.Send(packet);
        }

        protected virtual void _netManager_Connected(bool isSuccessfully) {
            Connected = isSuccessfully;
            if (!isSuccessfully) {
                dispatcher.BeginInvoke(()=>MessageBox.Show("Can't connect to server. Please try again later."));
                General.GameClasses.Game.IsOnline = false;
                App.GotoMainPage();
                return;
            }
            State = Lang.Connected;
            SayHello();
        }

        protected virtual void RestoreConnection()
        {
        }
    }
}
