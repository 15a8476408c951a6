/*
 * Drives the client side of an online match: it turns packets from the server into updates of the
 * shared Game state and of the roster, event and chat collections the screen binds to, and it
 * sends the player's turn, pass and leave requests. StartGame or ResumeGame must run first,
 * because they store the game ID used to join and create the collections that later packets fill.
 * Each TurnResultPacket goes through StartTurn, which resets ActionTracker and copies the server's
 * view of the country; TurnDone later packs what ActionTracker and the warlords hold into one
 * packet. Screen-facing changes and the four events are posted to the dispatcher.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using General.GameClasses;
using General.LangRes;
using General.OnlineGameClasses;
using General.Utils;
using PacketTypes.Packets;
using PacketTypes.Packets.Authorization;
using PacketTypes.Packets.CreatedGameScreen;
using PacketTypes.Packets.GameHall;
using PacketTypes.Packets.InGame;
using PacketTypes.Packets.Other;
using General.ViewModels;

#endregion

namespace General.ViewModels
{
    #region

    /// <summary>
    /// Its four events are raised only through dispatcher posts, so handlers run asynchronously on
    /// the dispatcher thread rather than inside the method that raised them.
    /// </summary>
    public class OnlineGameViewModel : NetViewModel
    {
        /// <summary>
        /// Backing delegates for the four events; the custom accessors below change them with
        /// compare-and-swap.
        /// </summary>
        private UpdateEvent _onPlayerLost;
        private UpdateEvent _onPlayerWin;
        private UpdateEvent _onTurnAccepted;
        private UpdateEvent _onNextTurn;

        private string GameId;
        /// <summary>
        /// Stays null until the first StatPacket arrives; each StatPacket then appends its XML
        /// element.
        /// </summary>
        public List<XElement> StatData;

        /// <summary>
        /// Adds and removes handlers without a lock. Each pass combines the handler with the
        /// delegate last read and swaps the result in only if the field still holds that delegate;
        /// if another thread changed it meanwhile, CompareExchange returns the new value and the
        /// loop retries with it. The three events below use the same pattern.
        /// </summary>
        public event UpdateEvent PlayerLost
        {
            add
            {
                UpdateEvent _handler = _onPlayerLost;
                UpdateEvent _assumedHandler;
                do
                {
                    _assumedHandler = _handler;
                    var _combinedHandler = (UpdateEvent)Delegate.Combine(_assumedHandler, value);
                    _handler = Interlocked.CompareExchange(ref _onPlayerLost, _combinedHandler, _assumedHandler);
                } while (_handler != _assumedHandler);
            }
            remove
            {
                UpdateEvent _handler = _onPlayerLost;
                UpdateEvent _assumedHandler;
                do
                {
                    _assumedHandler = _handler;
                    var _removedHandler = (UpdateEvent)Delegate.Remove(_assumedHandler, value);
                    _handler = Interlocked.CompareExchange(ref _onPlayerLost, _removedHandler, _assumedHandler);

                } while (_handler != _assumedHandler);
            }
        }

        public event UpdateEvent PlayerWin
        {
            add
            {
                UpdateEvent _handler = _onPlayerWin;
                UpdateEvent _assumedHandler;
                do
                {
                    _assumedHandler = _handler;
                    var _combinedHandler = (UpdateEvent)Delegate.Combine(_assumedHandler, value);
                    _handler = Interlocked.CompareExchange(ref _onPlayerWin, _combinedHandler, _assumedHandler);
                } while (_handler != _assumedHandler);
            }
            remove
            {
                UpdateEvent _handler = _onPlayerWin;
                UpdateEvent _assumedHandler;
                do
                {
                    _assumedHandler = _handler;
                    var _removedHandler = (UpdateEvent)Delegate.Remove(_assumedHandler, value);
                    _handler = Interlocked.CompareExchange(ref _onPlayerWin, _removedHandler, _assumedHandler);
                } while (_handler != _assumedHandler);
            }
        }

        public event UpdateEvent TurnAccepted
        {
            add
            {
                UpdateEvent _handler = _onTurnAccepted;
                UpdateEvent _assumedHandler;
                do
                {
                    _assumedHandler = _handler;
                    var _combinedHandler = (UpdateEvent)Delegate.Combine(_assumedHandler, value);
                    _handler = Interlocked.CompareExchange(ref _onTurnAccepted, _combinedHandler, _assumedHandler);
                } while (_handler != _assumedHandler);
            }
            remove
            {
                UpdateEvent _handler = _onTurnAccepted;
                UpdateEvent _assumedHandler;
                do
                {
                    _assumedHandler = _handler;
                    var _removedHandler = (UpdateEvent)Delegate.Remove(_assumedHandler, value);
                    _handler = Interlocked.CompareExchange(ref _onTurnAccepted, _removedHandler, _assumedHandler);
                } while (_handler != _assumedHandler);
            }
        }

        public event UpdateEvent NextTurn
        {
            add
            {
                UpdateEvent _handler = this._onNextTurn;
                UpdateEvent _assumedHandler;
                do
                {
                    _assumedHandler = _handler;
                    var _combinedHandler = (UpdateEvent)Delegate.Combine(_assumedHandler, value);
                    _handler = Interlocked.CompareExchange(ref this._onNextTurn, _combinedHandler, _assumedHandler);
                } while (_handler != _assumedHandler);
            }
            remove
            {
                UpdateEvent _handler = this._onNextTurn;
                UpdateEvent _assumedHandler;
                do
                {
                    _assumedHandler = _handler;
                    var _removedHandler = (UpdateEvent)Delegate.Remove(_assumedHandler, value);
                    _handler = Interlocked.CompareExchange(ref this._onNextTurn, _removedHandler, _assumedHandler);
                } while (_handler != _assumedHandler);
            }
        }
        /// <summary>
        /// System.Threading.Timer: its callback runs on a pool thread, first one second after
        /// construction and then each second.
        /// </summary>
        Timer TurnTimer;

        public OnlineGameViewModel()
        {
            TurnTimer = new Timer(
                TurnTimer_Tick, null, 1000,
                1000);
        }

        /// <summary>
        /// Queues the handlers on the dispatcher with state as their argument; it is raised after
        /// each TurnResultPacket, once StartTurn has applied it.
        /// </summary>
        private void OnNextTurn(object state = null)
        {
            if (this._onNextTurn != null)
                dispatcher.BeginInvoke(_onNextTurn, state);
        }

        /// <summary>
        /// Counts the turn clock down by one per tick and stops at zero; StartTurn sets the
        /// starting value.
        /// </summary>
        private void TurnTimer_Tick(object sender)
        {
            if (TurnTimeLeft > 0) TurnTimeLeft--;
        }

        /// <summary>
        /// Raised when the server confirms that this device's player finished the turn.
        /// </summary>
        private void OnTurnAccepted(object state = null)
        {
            if (_onTurnAccepted != null)
                dispatcher.BeginInvoke(_onTurnAccepted, state);
        }

        /// <summary>
        /// Raised for a GameOverPacket without IsWinner; GameEndScores and KilledBy are set before
        /// the post.
        /// </summary>
        private void OnPlayerLost(GameOverPacket p)
        {
            if (_onPlayerLost != null)
                dispatcher.BeginInvoke(_onPlayerLost, p);
        }

        private void OnPlayerWin(GameOverPacket p)
        {
            if (_onPlayerWin != null)
                dispatcher.BeginInvoke(_onPlayerWin, p);
        }

        #region Properties

        private bool _isTurnDone;
        /// <summary>
        /// Raises change notification on each set, even when the value is the same.
        /// </summary>
        public bool IsTurnDone
        {
            get
            {
                return _isTurnDone;
            }
            set
            {
                _isTurnDone = value;
                OnPropertyChanged("IsTurnDone");
            }
        }

        private int _turnTimeLeft;
        public int TurnTimeLeft
        {
            get
            {
                return _turnTimeLeft;
            }
            set
            {
                _turnTimeLeft = value;
                OnPropertyChanged("TurnTimeLeft");
            }
        }

        /// <summary>
        /// Filled from the last GameOverPacket before the win or loss event is posted.
        /// </summary>
        public int GameEndScores;

        public ObservableCollection<object> EventsList { get; private set; }

        public ObservableCollection<ExtendedPlayerInfo> AllPlayers { get; private set; }

        /// <summary>
        /// Builds a new filtered collection on every get. Edits to AllPlayers or to a player's
        /// IsTurnDone therefore reach the screen only when code raises a change for this property
        /// name, as the roster updates do.
        /// </summary>
        public ObservableCollection<ExtendedPlayerInfo> ReadyPlayersList
        {
            get
            {
                return new ObservableCollection<ExtendedPlayerInfo>(AllPlayers.Where(p => p.IsTurnDone));
            }
        }

        public ObservableCollection<ExtendedPlayerInfo> NotReadyPlayersList
        {
            get
            {
                return new ObservableCollection<ExtendedPlayerInfo>(AllPlayers.Where(p => !p.IsTurnDone));
            }
        }
        #endregion

        /// <summary>
        /// Dispatches each incoming packet by type; HostNotifyPacket and any type not listed are
        /// ignored. The welcome reply triggers the join request for GameId, and a turn result is
        /// applied before NextTurn is raised.
        /// </summary>
        protected override void NetManagerPacketReceived(Packet packet)
        {
            if (packet is WelcomePacket)
            {
                var wp = packet as WelcomePacket;
                // An empty message shows no box, but the join is still sent.
                if (wp.WelcomeMessage.Length > 0)
                {
                    dispatcher.BeginInvoke(
                        () =>
                        MessageBox.Show(wp.WelcomeMessage));
                }

                JoinGamePacket jp = new JoinGamePacket { JoinGameID = GameId };
                _netManager.Send(jp);
            }
            else if (packet is TurnResultPacket)
            {
                StartTurn((TurnResultPacket)packet);
                OnNextTurn();
            }
            else if (packet is GameOverPacket)
            {
                var gp = packet as GameOverPacket;
                GameEndScores = gp.Scores;
                // Records on the current country who eliminated it before either event is posted.
                GameClasses.Game.CurCountry.KilledBy = gp.KilledBy;
                if (gp.IsWinner)
                    OnPlayerWin(gp);
                else
                    OnPlayerLost(gp);
            }
            else if (packet is PlayerDonePacket)
            {
                MarkPlayerDone((PlayerDonePacket)packet);
            }
            else if (packet is MessagePacket)
            {
                onChatMessage((MessagePacket)packet);
            }
            else if (packet is PlayerJoinedPacket)
            {
                onPlayerJoined((PlayerJoinedPacket)packet);
            }
            else if (packet is HostNotifyPacket)
            { }
            else if (packet is StatPacket)
            {
                if (StatData == null)
                {
                    StatData = new List<XElement>();
                }
                StatData.Add(((StatPacket)packet).StatData);
            }
        }

        /// <summary>
        /// Merges a roster update on the dispatcher and does nothing before StartGame has created
        /// AllPlayers. Known players are updated when joining, or marked offline with a chat line
        /// when leaving. Unknown players are added only when joining, with a chat line if they are
        /// online; a leave for an unknown player is dropped.
        /// </summary>
        public void onPlayerJoined(PlayerJoinedPacket packet)
        {
            if (AllPlayers == null) return;
            dispatcher.BeginInvoke(
                () =>
                {
                    ExtendedPlayerInfo existingPlayer;
                    foreach (PlayerInfo playerInfo in packet.Pinfo)
                    {
                        existingPlayer = AllPlayers.FirstOrDefault(p => p.Id == playerInfo.Id);
                        if (existingPlayer != null)
                        {
                            if (packet.isJoined)
                            {
                                existingPlayer.IsTurnDone = playerInfo.IsTurnDone;
                                existingPlayer.IsPlayerOnline = playerInfo.IsPlayerOnline;
                            }
                            else
                            {
                                existingPlayer.IsPlayerOnline = false;
                                Chat += string.Format(Lang._034_playerLeave, playerInfo.Nick) + "\n";
                            }
                        }
                        else
                        {
                            if (packet.isJoined)
                            {
                                AllPlayers.Add(new ExtendedPlayerInfo
                                {
                                    Id = playerInfo.Id,
                                    Nick = playerInfo.Nick,
                                    IsTurnDone = playerInfo.IsTurnDone,
                                    IsPlayerOnline = playerInfo.IsPlayerOnline
                                });
                                if (playerInfo.IsPlayerOnline)
                                    Chat += string.Format(Lang._033_playerJoined, playerInfo.Nick) + "\n";
                            }
                        }
                    }
                    // Both lists are rebuilt on read, so they must be announced after the merge.
                    OnPropertyChanged("ReadyPlayersList");
                    OnPropertyChanged("NotReadyPlayersList");
                });
        }

        /// <summary>
        /// Announces this device's own completion at once, off the dispatcher. It then marks the
        /// player on the dispatcher, adding them to the roster if the server names someone not yet
        /// listed.
        /// </summary>
        private void MarkPlayerDone(PlayerDonePacket packet)
        {
            if (packet.Pinfo.Id == genUtils.DeviceID)
            {
                OnTurnAccepted();
                IsTurnDone = true;
            }
            dispatcher.BeginInvoke(
                () =>
                {
                    var donePlayer = AllPlayers.FirstOrDefault(p => p.Id == packet.Pinfo.Id);
                    if (donePlayer != null)
                        donePlayer.IsTurnDone = true;
                    else
                    {
                        AllPlayers.Add(new ExtendedPlayerInfo(packet.Pinfo));
                    }
                    OnPropertyChanged("ReadyPlayersList");
                    OnPropertyChanged("NotReadyPlayersList");
                });
        }

        /// <summary>
        /// Stores the ID that the welcome reply later uses to join. It creates AllPlayers at once
        /// so roster packets are no longer dropped, but fills it and creates EventsList on the
        /// dispatcher. That post is queued before those StartTurn makes, so EventsList exists when
        /// its events are added.
        /// </summary>
        public void StartGame(
            TurnResultPacket tp,
            IEnumerable<ExtendedPlayerInfo> playersList,
            string ID)
        {
            GameId = ID;
            AllPlayers = new ObservableCollection<ExtendedPlayerInfo>();
            dispatcher.BeginInvoke(() =>
            {
                foreach (var player in playersList)
                    AllPlayers.Add(player);
                EventsList = new ObservableCollection<object>();
            });

            Game.world.InitCountries(Game.world.countriesNum);

            StartTurn(tp);
        }

        /// <summary>
        /// Roster and event changes are posted to the dispatcher and apply after this returns.
        /// Year, map, turn, science, warlords, territory and neighbours are set directly, while the
        /// economy is also posted.
        /// </summary>
        public void StartTurn(TurnResultPacket tp)
        {
            Game.CurYear = tp.Year;
            // отключаем кнопку "Готово"
            IsTurnDone = tp.IsTurnDone;
            // Clearing here means TurnDone reports only what was bought or fired in this turn.
            ActionTracker.Reset();
            dispatcher.BeginInvoke(() =>
            {
                foreach (var p in AllPlayers)
                    p.IsTurnDone = false;
                OnPropertyChanged("ReadyPlayersList");
                OnPropertyChanged("NotReadyPlayersList");
            });
            Game.world.SetMap(tp.Map);
            Game.CurTurn = tp.CountryId;

            SetScience(tp);
            SetEconomy(tp);
            SetWarlords(tp);

            // подсчет территорий
            Game.CurCountry.TerrQuantity =
                tp.Map.Where(a => a == Game.CurCountry.ID).Count();
            Game.CurCountry.SeaTerrQuantity =
                tp.Map.Where(a => a == (Game.CurCountry.ID + 128)).Count();

            // определение смежных стран
            Game.CurCountry.Neighbors.Clear();
            Game.CurCountry.SeaNeighbors.Clear();
            // A neighbour can be flagged as both land and sea, and then it enters both lists. Each
            // neighbour's population and territory size also overwrite that country's entry in the
            // world, indexed by its ID.
            foreach (var n in tp.Neighbours)
            {
                if (n.isLandNeib)
                    Game.CurCountry.Neighbors.Add(n.ID);
                if (n.isSeaNeib)
                    Game.CurCountry.SeaNeighbors.Add(n.ID);
                Game.world.Countries[n.ID].Eco.Peasants = n.Population;
                Game.world.Countries[n.ID].TerrQuantity = n.Terrytory;
            }

            dispatcher.BeginInvoke(() =>
            {
                EventsList.Clear();
                // Colour arrives packed as 0xRRGGBB: shifting by 16, shifting by 8 and taking the
                // remainder by 256 give red, green and blue. The byte casts keep the low eight
                // bits, and alpha is fixed at 255. For 0xFF8000 this yields 255, 128, 0.
                foreach (var ev in tp.Events)
                    EventsList.Add(new GenEvent(Game.CurCountry, ev.Info,
                                                Color.FromArgb(255,
                                                               (byte)((ev.color >> 16)),
                                                               (byte)(ev.color >> 8),
                                                               (byte)(ev.color % 256)))
                                       {
                                           fightInfo = ev.fightResult
                                       });
            });

            // Set last, so the countdown starts from the server's remaining time for this turn.
            TurnTimeLeft = tp.timeLeft;
        }

        /// <summary>
        /// Clears first, so a packet with no warlord list leaves the country with none; each entry
        /// is wrapped in a Warlord owned by the current country.
        /// </summary>
        private void SetWarlords(TurnResultPacket tp)
        {
            // переносим информацию о полководцах
            Game.CurCountry.WarLords.Clear();
            if (tp.Warlords == null)
                return;
            foreach (var wl in tp.Warlords)
            {
                Game.CurCountry.WarLords.Add(new Warlord(Game.CurCountry, wl));
            }
        }

        /// <summary>
        /// Runs on the dispatcher, so these values change after StartTurn returns; free scientists
        /// come from the science block, not the economy block.
        /// </summary>
        private static void SetEconomy(TurnResultPacket tp)
        {
            dispatcher.BeginInvoke(() =>
            {
                Game.CurCountry.Eco.Money = tp.Eco.Money;
                Game.CurCountry.Eco.Peasants = tp.Eco.Peasants;
                Game.CurCountry.Eco.FreeScientists = tp.SciInfo.FreeScientists;
                Game.CurCountry.Eco.FreeSoldiers = tp.Eco.Soldiers;
                Game.CurCountry.Eco.FreeShips = tp.Eco.Ships;
            });
        }

        /// <summary>
        /// Each science's info array is read as level, busy men, needed men and progress at indices
        /// 0 to 3, so each array needs at least four entries; the coefficient comes from its own
        /// field.
        /// </summary>
        private static void SetScience(TurnResultPacket tp)
        {
            Game.CurCountry.science.Agriculture.CurLevel = tp.SciInfo.AgriculInfo[0];
            Game.CurCountry.science.Agriculture.BusyMen = tp.SciInfo.AgriculInfo[1];
            Game.CurCountry.science.Agriculture.NeedMen = tp.SciInfo.AgriculInfo[2];
            Game.CurCountry.science.Agriculture.Progress = tp.SciInfo.AgriculInfo[3];
            Game.CurCountry.science.Agriculture.Coeff = tp.SciInfo.AgriculKoef;
            Game.CurCountry.science.Fishery.CurLevel = tp.SciInfo.FisheryInfo[0];
            Game.CurCountry.science.Fishery.BusyMen = tp.SciInfo.FisheryInfo[1];
            Game.CurCountry.science.Fishery.NeedMen = tp.SciInfo.FisheryInfo[2];
            Game.CurCountry.science.Fishery.Progress = tp.SciInfo.FisheryInfo[3];
            Game.CurCountry.science.Fishery.Coeff = tp.SciInfo.FisheryKoef;
            Game.CurCountry.science.Monetary.CurLevel = tp.SciInfo.FinanceInfo[0];
            Game.CurCountry.science.Monetary.BusyMen = tp.SciInfo.FinanceInfo[1];
            Game.CurCountry.science.Monetary.NeedMen = tp.SciInfo.FinanceInfo[2];
            Game.CurCountry.science.Monetary.Progress = tp.SciInfo.FinanceInfo[3];
            Game.CurCountry.science.Monetary.Coeff = tp.SciInfo.FinanceKoef;
            Game.CurCountry.science.Navy.CurLevel = tp.SciInfo.NavtechInfo[0];
            Game.CurCountry.science.Navy.BusyMen = tp.SciInfo.NavtechInfo[1];
            Game.CurCountry.science.Navy.NeedMen = tp.SciInfo.NavtechInfo[2];
            Game.CurCountry.science.Navy.Progress = tp.SciInfo.NavtechInfo[3];
            Game.CurCountry.science.Navy.Coeff = tp.SciInfo.NavtechKoef;
            Game.CurCountry.science.PopGrowth.CurLevel = tp.SciInfo.PopGrowInfo[0];
            Game.CurCountry.science.PopGrowth.BusyMen = tp.SciInfo.PopGrowInfo[1];
            Game.CurCountry.science.PopGrowth.NeedMen = tp.SciInfo.PopGrowInfo[2];
            Game.CurCountry.science.PopGrowth.Progress = tp.SciInfo.PopGrowInfo[3];
            Game.CurCountry.science.PopGrowth.Coeff = tp.SciInfo.PopGrowKoef;
            Game.CurCountry.science.PopulationDense.CurLevel = tp.SciInfo.PopDensInfo[0];
            Game.CurCountry.science.PopulationDense.BusyMen = tp.SciInfo.PopDensInfo[1];
            Game.CurCountry.science.PopulationDense.NeedMen = tp.SciInfo.PopDensInfo[2];
            Game.CurCountry.science.PopulationDense.Progress = tp.SciInfo.PopDensInfo[3];
            Game.CurCountry.science.PopulationDense.Coeff = tp.SciInfo.PopDensKoef;
            Game.CurCountry.science.Scientific.CurLevel = tp.SciInfo.SciPotnInfo[0];
            Game.CurCountry.science.Scientific.BusyMen = tp.SciInfo.SciPotnInfo[1];
            Game.CurCountry.science.Scientific.NeedMen = tp.SciInfo.SciPotnInfo[2];
            Game.CurCountry.science.Scientific.Progress = tp.SciInfo.SciPotnInfo[3];
            Game.CurCountry.science.Scientific.Coeff = tp.SciInfo.SciPotnKoef;
            Game.CurCountry.science.WarTech.CurLevel = tp.SciInfo.WartechInfo[0];
            Game.CurCountry.science.WarTech.BusyMen = tp.SciInfo.WartechInfo[1];
            Game.CurCountry.science.WarTech.NeedMen = tp.SciInfo.WartechInfo[2];
            Game.CurCountry.science.WarTech.Progress = tp.SciInfo.WartechInfo[3];
            Game.CurCountry.science.WarTech.Coeff = tp.SciInfo.WartechKoef;
        }

        /// <summary>
        /// Builds one packet and sends it. The packet holds this turn's purchase counts from
        /// ActionTracker and the current scientist placement of all eight sciences plus the free
        /// ones. It also holds the IDs of fired warlords, full data for bought ones and an order
        /// for every warlord now in the country. This call does not set IsTurnDone; the
        /// PlayerDonePacket for this device does.
        /// </summary>
        public void TurnDone()
        {
            TurnActionsPacket tap = new TurnActionsPacket();
            // экономика
            tap.Eco.ScientistsBought = ActionTracker.ScientistsBought;
            tap.Eco.SoldiersBought = ActionTracker.SoldiersBought;
            tap.Eco.ShipsBought = ActionTracker.ShipsBought;
            // наука
            tap.SciSetups.AgriculScientists = Game.CurCountry.science.Agriculture.BusyMen;
            tap.SciSetups.FinanceScientists = Game.CurCountry.science.Monetary.BusyMen;
            tap.SciSetups.FisheryScientists = Game.CurCountry.science.Fishery.BusyMen;
            tap.SciSetups.NavtechScientists = Game.CurCountry.science.Navy.BusyMen;
            tap.SciSetups.PopDensScientists = Game.CurCountry.science.PopulationDense.BusyMen;
            tap.SciSetups.PopGrowScientists = Game.CurCountry.science.PopGrowth.BusyMen;
            tap.SciSetups.ScienceScientists = Game.CurCountry.science.Scientific.BusyMen;
            tap.SciSetups.WartechScientists = Game.CurCountry.science.WarTech.BusyMen;
            tap.SciSetups.FreeScientists = Game.CurCountry.Eco.FreeScientists;
            // полководцы
            foreach (Warlord wl in ActionTracker.FiredGensList)
            {
                tap.FiredGens.Add(wl.ID);
            }
            NewGenInfo gen;
            foreach (Warlord wl in ActionTracker.BoughtGensList)
            {
                gen = new NewGenInfo
                {
                    age = wl.Age,
                    id = wl.ID,
                    skill = wl.Skill,
                    speed = wl.Speed,
                    type = wl.Type,
                    Name = wl.Name
                };
                tap.NewGens.Add(gen);
            }
            GenOrder order;
            // приказы полководцев
            foreach (Warlord wl in Game.CurCountry.WarLords)
            {
                order = new GenOrder
                {
                    genId = wl.ID,
                    targetId = wl.Target,
                    units = wl.Units,
                    order = wl.Action
                };
                tap.GenOrders.Add(order);
            }
            // шлем пакет
            _netManager.Send(tap);
        }

        /// <summary>
        /// Reports leaving with the same packet type the server uses for roster changes, with
        /// isJoined false.
        /// </summary>
        public void LeaveGame()
        {
            PlayerJoinedPacket pjp = new PlayerJoinedPacket { isJoined = false };
            _netManager.Send(pjp);
        }

        /// <summary>
        /// Sends a pass request with no payload.
        /// </summary>
        public void PassTurn()
        {
            _netManager.Send(new PassPacket());
        }

        /// <summary>
        /// Rebuilds the world from the packet's map before StartGame. The roster starts empty, and
        /// roster and done packets fill it later.
        /// </summary>
        public void ResumeGame(TurnResultPacket packet, string ID)
        {
            Game.world = new World(packet.mapSize, packet.Map, 20);
            StartGame(packet, new List<ExtendedPlayerInfo>(), ID);
        }
    }

    /// <summary>
    /// Adds a status icon and a nickname display to the player data for the roster lists.
    /// </summary>
    public class ExtendedPlayerInfo : PlayerInfo
    {
        public ExtendedPlayerInfo()
        {
        }

        /// <summary>
        /// Copies the four base fields so a player from a packet can join the roster.
        /// </summary>
        public ExtendedPlayerInfo(PlayerInfo playerInfo)
        {
            Id = playerInfo.Id;
            Nick = playerInfo.Nick;
            IsTurnDone = playerInfo.IsTurnDone;
            IsPlayerOnline = playerInfo.IsPlayerOnline;
        }

        /// <summary>
        /// Creates a new brush on every get: the grey light for offline players, the green one
        /// otherwise.
        /// </summary>
        public Brush Semaphore
        {
            get
            {
                Uri uri = new Uri("/General;component/Images/Icons/GreenLight.png", UriKind.Relative);
                if (!IsPlayerOnline)
                {
                    uri = new Uri("/General;component/Images/Icons/GreyLight.png", UriKind.Relative);
                    return new ImageBrush { ImageSource = new BitmapImage(uri) };
                }
                else
                {
                    return new ImageBrush { ImageSource = new BitmapImage(uri) };
                }
            }
        }

        /// <summary>
        /// Returns the nickname, so controls that show players without a template display it.
        /// </summary>
        public override string ToString()
        {
            return Nick;
        }
    }

    #endregion
}
