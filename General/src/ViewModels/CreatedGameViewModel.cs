/*
 * Backs the lobby of an online game from creating or joining it until it starts. A creator sends a
 * CreateGamePacket with the local map on Activate. A joiner first gets Info through PrepareToJoin,
 * then answers the server's WelcomePacket with a JoinGamePacket carrying Info.Id; a JoinedPacket
 * then replaces Info and world. PlayerJoinedPacket keeps Players current and HostNotifyPacket
 * grants host rights. A TurnResultPacket hands the players and game id to App.OnlineGameVM and
 * opens the online page. Message boxes, the GameJoined event and player-list changes are posted
 * through dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Controls.Maps;
using General.GameClasses;
using General.LangRes;
using General.Utils;
using PacketTypes;
using PacketTypes.Packets;
using PacketTypes.Packets.Authorization;
using PacketTypes.Packets.CreatedGameScreen;
using PacketTypes.Packets.GameHall;
using PacketTypes.Packets.InGame;
using System.Collections.ObjectModel;
using PacketTypes.Packets.Other;
using System.Windows.Threading;

namespace General.ViewModels
{
    public class CreatedGameViewModel : NetViewModel
    {

        #region Properties

        #region events

        private GameJoinedEvent evGameJoined;
        /// <summary>
        /// Subscribers are kept in evGameJoined through a compare-and-swap loop rather than a lock,
        /// so concurrent add and remove calls do not lose each other's changes. OnGameJoined raises
        /// the event.
        /// </summary>
        public event GameJoinedEvent GameJoined
        {
            add
            {
                GameJoinedEvent comparand, orgValue = evGameJoined;
                do
                {
                    comparand = orgValue; //the value we expect to overwrite
                    GameJoinedEvent newEvent = (GameJoinedEvent)Delegate.Combine(comparand, value); //add the event
                    orgValue = System.Threading.Interlocked.CompareExchange<GameJoinedEvent>(ref evGameJoined, newEvent, comparand);
                    //only change the value of evGameJoined if comparand hasn't changed
                } while (orgValue != comparand); //we try again if the value changed
            }
            remove
            {
                GameJoinedEvent comparand, orgValue = evGameJoined;
                do
                {
                    comparand = orgValue; //the value we expect to overwrite
                    GameJoinedEvent newEvent = (GameJoinedEvent)Delegate.Remove(comparand, value); //remove the event
                    orgValue = System.Threading.Interlocked.CompareExchange<GameJoinedEvent>(ref evGameJoined, newEvent, comparand);
                    //only change the value of evGameJoined if comparand hasn't changed
                } while (orgValue != comparand); //we try again if the value changed
            }
        }

        #endregion

        private World _world;
        /// <summary>
        /// The setter raises change notifications for all five display properties, because they
        /// read world or Info. Info raises none itself, so it must be assigned before world for
        /// listeners to see the new Info.
        /// </summary>
        public World world
        {
            get { return _world; }

            set
            {
                 _world = value;
                 OnPropertyChanged("CountriesNum");
                 OnPropertyChanged("MapSize");
                 OnPropertyChanged("CreatorNick");
                 OnPropertyChanged("GameType");
                 OnPropertyChanged("TimeLimit");
            }
        }

        public bool IsCreator { get; set; }
        public GameInfo Info { get; private set; }
        /// <summary>
        /// Does nothing when there are no subscribers. It is invoked through the dispatcher from
        /// the JoinedPacket branch.
        /// </summary>
        private void OnGameJoined()
        {
            if (evGameJoined != null)
                evGameJoined(this);
        }

       public int CountriesNum
        {
            get
            {
                if (world != null) return world.countriesNum;
                return 0;
            }
        }
        public int MapSize {
            get
            {
                if (world != null) return world.size;
                return 0;
            }
        }
        public string CreatorNick
        {
            get
            {
                if (Info != null) return Info.CreatorNick;
                return "";
            }
        }
        public string GameType
        {
            get
            {
                if (Info == null) return "";
                switch (Info.Type)
                {
                    case PacketTypes.GameTypes.loaded:
                        return Lang.Loaded;
                    case PacketTypes.GameTypes.random:
                        return Lang.Random;
                    case PacketTypes.GameTypes.real:
                        return Lang.Real;
                    default:
                        // Any other game type falls back to the name of the locally chosen
                        // Game.GameType, not the type in Info.
                        return General.GameClasses.Game.GameType.ToString();
                }
            }
        }
        public string TimeLimit{
            get
            {
                if (Info != null) return Info.TimeLimit.ToString();
                return "";
            }
        }

        private bool _isHost;
        public bool IsHost
        {
            get
            {
                return _isHost;
            }
            set
            {
                _isHost = value;
                OnPropertyChanged("IsHost");
            }
        }

        private readonly ObservableCollection<ExtendedPlayerInfo> _playersList=new ObservableCollection<ExtendedPlayerInfo>();
        public ObservableCollection<ExtendedPlayerInfo> Players
        {
            get
            {
                return _playersList;
            }
        }

        #endregion

        public CreatedGameViewModel():base()
        {
            // The list starts with the local device's own entry, so the player appears before any
            // PlayerJoinedPacket arrives. Reset restores this same state.
            _playersList.Add(new ExtendedPlayerInfo {Id=General.Utils.genUtils.DeviceID,Nick=PlayerNick});
        }

        public override void Activate(Dispatcher d)
        {
            base.Activate(d);
            // Only the creator announces the game; joiners wait for the server's WelcomePacket.
            if (IsCreator)
            {
                SendGameCreated();
            }
        }

        protected override void NetManagerPacketReceived(Packet packet)
        {
            if (packet is WelcomePacket) 
            {
                var welcomePacket = (packet as WelcomePacket);
                if (welcomePacket.WelcomeMessage.Length > 0)
                {
                    dispatcher.BeginInvoke(() => System.Windows.MessageBox.Show(welcomePacket.WelcomeMessage));
                }
                // Info must already be set, by PrepareToJoin, at this point, because its Id names
                // the game to join.
                var joinGamePacket = new JoinGamePacket
                {
                    JoinGameID = Info.Id
                };
                _netManager.Send(joinGamePacket);
            }
            else if (packet is JoinedPacket)
            {
                var p = (packet as JoinedPacket);
                // Info is assigned before world so that the notifications raised by the world
                // setter report the new game's values.
                Info = p.Info;
                // MapSize and CountriesNum arrive as strings in GameInfo and are converted to int
                // here.
                world = new World(Convert.ToInt32(p.Info.MapSize), p.Map,Convert.ToInt32(p.Info.CountriesNum));
                IsCreator = false;
                dispatcher.BeginInvoke(() => OnGameJoined());
            }
            else if (packet is MessagePacket)
            {
                onChatMessage((MessagePacket)packet);
            }
            else if (packet is PlayerJoinedPacket)
            {
               onPlayerJoined((PlayerJoinedPacket) packet);
            }
            else if(packet is HostNotifyPacket)
            {
                IsHost = true;
            }
            else if (packet is TurnResultPacket)
            {
                // The gathered player list and game id are passed on before navigating, and the
                // game is marked as started afterwards.
                App.OnlineGameVM.StartGame((TurnResultPacket)packet, _playersList, Info.Id);
                App.GotoOnlinePage();

                Game.IsGameStarted = true;
            }
        }

        /// <summary>
        /// Returns the instance to its constructor state so it can be reused for another game.
        /// _world is cleared through the field, so no notifications are raised for the map
        /// properties.
        /// </summary>
        public void Reset()
        {
            IsCreator = false;
            Info = null;
            _world = null;
            IsHost = false;
            _playersList.Clear();
            _playersList.Add(new ExtendedPlayerInfo { Id = genUtils.DeviceID, Nick = PlayerNick });
            Chat = "";
        }

        public void PrepareToJoin(JoinedPacket packet)
        {
        // Sets the game to join before the network handshake. As in Reset, the field assignment
        // raises no notifications.
        Info = packet.Info;
        _world= new World(Convert.ToInt32(packet.Info.MapSize), packet.Map, Convert.ToInt32(packet.Info.CountriesNum));
        }


        public void onPlayerJoined(PlayerJoinedPacket packet)
        {
            // Changes to the ObservableCollection and the Players notification are posted through
            // the dispatcher.
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    if (packet.isJoined)
                    {
                        // A join adds only ids not already in the list, so a repeated or
                        // overlapping packet creates no duplicates.
                        foreach (var playerInfo in packet.Pinfo.Where(playerInfo => _playersList.All(p => p.Id != playerInfo.Id)))
                        {
                            _playersList.Add(new ExtendedPlayerInfo(playerInfo));
                        }
                    }
                    else
                    {
                        // A leave removes each listed id that is present; unknown ids are skipped.
                        foreach (var p in packet.Pinfo) {
                            var leftPlayer = _playersList.FirstOrDefault(x => x.Id == p.Id);
                            if (leftPlayer != null)
                                _playersList.Remove(leftPlayer);
                        }
                    }
                }
                catch(Exception)
                {
                }
                OnPropertyChanged("Players");
            });
        }

        public void SendGameCreated()
        {
            // Id and Password are sent empty and JoinedPlayersNum as "0". Map size and country
            // count come from the local Game.world as strings; the remaining options come from
            // AppSettings.
            var packet=new CreateGamePacket()
                           {
                               Info = new GameInfo()
                                          {
                                                Id="",
                                                JoinedPlayersNum = "0",
                                                MapSize = Convert.ToString(General.GameClasses.Game.world.size),
                                                TimeLimit= AppSettings.OnlineGameTimeLimit,
                                                Password = "",
                                                Type=General.GameClasses.Game.GameType,
                                                CreatorNick = AppSettings.PlayerNick,
                                                CountriesNum = Convert.ToString(General.GameClasses.Game.world.countriesNum), 
                                                WaitForLeavers = AppSettings.WaitForLeavers
                                          },
                               Map = GetMapBytes()
                           };

            _netManager.Send(packet);
        }

        /// <summary>
        /// Flattens the square world matrix row by row: cell (i, j) goes to index i*size + j, so a
        /// size of 75 gives 5625 bytes.
        /// </summary>
        private byte[] GetMapBytes()
        {
            int sz = General.GameClasses.Game.world.size;
            var bts = new byte[sz * sz];

            for (int i = 0; i < sz; ++i)
            {
                for (int j = 0; j < sz; ++j)
                {
                    bts[(i * sz + j)] = General.GameClasses.Game.world.matrix[i, j].CurOwner;
                    // Sea cells store the owner negated and wrapped to a byte; owner 3 becomes
                    // 253, and owner 0 stays 0 either way.
                    if (General.GameClasses.Game.world.matrix[i,j].isSeaPoint)
                        bts[i*sz+j] = (byte) -bts[i*sz+j];
                }
            }
            return bts;
        }

        public void SendGameLeave()
        {
            // Leaving reuses PlayerJoinedPacket with isJoined set to false.
            var packet = new PlayerJoinedPacket
                             {
                                 isJoined = false
                             };
            _netManager.Send(packet);
        }
        /// <summary>
        /// Only asks the server to start; the switch to the game happens when a TurnResultPacket
        /// arrives.
        /// </summary>
        public void StartGame()
        {
            _netManager.Send(new StartGamePacket());
        }

    }
}
