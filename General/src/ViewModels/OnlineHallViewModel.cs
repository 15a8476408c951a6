/*
 * Backs the online game hall screen. It fills All_GamesList from server packets and exposes three
 * views of it through SelectedCategory, where the "my" and "created" views are filtered copies
 * rebuilt on each read. NetManagerPacketReceived routes each packet type. Changes to the bound
 * game list are posted to the dispatcher, while join and resume packets are handed to
 * CreatedGameVM and OnlineGameVM before navigating. SendJoinGame must run before a
 * TurnResultPacket arrives, because the resume uses the SelectedGameId it stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using General.OnlineGameClasses;
using PacketTypes;
using PacketTypes.Packets;
using PacketTypes.Packets.GameHall;
using Microsoft.Phone.Notification;
using PacketTypes.Packets.Other;
using PacketTypes.Packets.CreatedGameScreen;
using PacketTypes.Packets.InGame;
using System.Windows.Threading;
using General.LangRes;
using PacketTypes.Packets.Authorization;

namespace General.ViewModels
{
    public class OnlineHallViewModel : NetViewModel
    {
        #region Constructors
        public OnlineHallViewModel()
        {
            All_GamesList = new ObservableCollection<ExtendedGameInfo>();
            SelectedCategory = AllGamesString;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set by SendJoinGame and passed to ResumeGame when a TurnResultPacket arrives.
        /// </summary>
        private string SelectedGameId;
        public string _selectedCategory;
        public string SelectedCategory
        {
            get { return _selectedCategory; }
            // Setting the same value does nothing. A new value also raises SelectedGamesList so
            // the bound list switches views.
            set
            {
                if (_selectedCategory == value)
                    return;

                _selectedCategory = value;
                OnPropertyChanged("SelectedCategory");
                OnPropertyChanged("SelectedGamesList");
            }
        }

        /// <summary>
        /// These strings are compared by value with _selectedCategory, and the constructor starts
        /// on AllGamesString.
        /// </summary>
        private string AllGamesString = Lang._041_filter_AllGames;
        private string MyGamesString = Lang._042_filter_MyGames;
        private string CreatedGamesString = Lang._043_filter_CreatedGames;

        /// <summary>
        /// Builds a new collection on every read.
        /// </summary>
        public ObservableCollection<string> Selectors
        {
            get
            {
                var list = new ObservableCollection<string>();
                list.Add(AllGamesString);
                list.Add(MyGamesString);
                list.Add(CreatedGamesString);
                return list;
            }
        }

        
        /// <summary>
        /// Every read also raises TotalGamesCount. A category matching none of the three strings
        /// falls back to All_GamesList.
        /// </summary>
        public ObservableCollection<ExtendedGameInfo> SelectedGamesList
        {
            get
            {
                OnPropertyChanged("TotalGamesCount");
                if (_selectedCategory == MyGamesString)
                    return My_GamesList;

                if (_selectedCategory == CreatedGamesString)
                    return Created_GamesList;

                return All_GamesList;
            }
        }

        public List<ExtendedScoreInfo> TopScores { get; private set; }

        
        public ObservableCollection<ExtendedGameInfo> All_GamesList { get; private set; }

        /// <summary>
        /// Contains the games whose userState is not notJoin. Because this is a new copy, changes
        /// to All_GamesList show only after SelectedGamesList is raised again.
        /// </summary>
        public ObservableCollection<ExtendedGameInfo> My_GamesList
        {
            get
            {
                return new ObservableCollection<ExtendedGameInfo>(All_GamesList.Where(g => g.userState != UserState.notJoin));
            }
        }

        /// <summary>
        /// Contains the games with CurrentTurn equal to 0, also rebuilt as a copy on each read.
        /// </summary>
        public ObservableCollection<ExtendedGameInfo> Created_GamesList
        {
            get
            {
                return new ObservableCollection<ExtendedGameInfo>(All_GamesList.Where(g => g.CurrentTurn == 0));
            }
        }

        /// <summary>
        /// Counts every game, whatever category is selected.
        /// </summary>
        public int TotalGamesCount
        {
            get 
            {
                return All_GamesList.Count;
            }
        }

        private string _playersOnline;

        public string PlayersOnline {
            get
            {
                return _playersOnline;
            }
            set
            {
                _playersOnline = value;
                OnPropertyChanged("PlayersOnline");
            }
        }

        #endregion

        //Receive
        #region Events

        protected override void _netManager_Connected(bool isSuccessfully)
        {
            base._netManager_Connected(isSuccessfully);
        }

        protected override void NetManagerPacketReceived(Packet packet)
        {
            // After the welcome packet, the game list is requested on the dispatcher.
            if (packet is WelcomePacket)
            {
                PlayersOnline = ((WelcomePacket)packet).OnlinePlayers;
                dispatcher.BeginInvoke(() => AskGames());
            }
            else if (packet is OnlinePacket)
                PlayersOnline = ((OnlinePacket)packet).PlayersOnline;
            else if (packet is CreatedGamesPacket)
                dispatcher.BeginInvoke(() =>
                {
                    // Appends to the list that AskGames cleared, so games from earlier replies are
                    // not repeated.
                    foreach (var game in ((CreatedGamesPacket)packet).CreatedGames)
                        All_GamesList.Add(new ExtendedGameInfo(game));
                    OnPropertyChanged("SelectedGamesList");
                });
            else if (packet is NewGameCreatedPacket)
                dispatcher.BeginInvoke(() =>
                {
                    All_GamesList.Add(new ExtendedGameInfo(((NewGameCreatedPacket)packet).Info));
                    OnPropertyChanged("SelectedGamesList");
                });
            else if (packet is RemoveGamePacket)
                dispatcher.BeginInvoke(() => RemoveGame((RemoveGamePacket)packet));
            else if (packet is JoinedPacket)
                onJoinedPacket((JoinedPacket)packet);
            else if (packet is TurnResultPacket)
                onResumePacket((TurnResultPacket)packet);
            else if (packet is TopScoresPacket)
                onTopScoresReceive((TopScoresPacket)packet);
            else if (packet is MessagePacket)
                onChatMessage((MessagePacket)packet);
            else if (packet is PlayerJoinedPacket)
                App.CreatedGameVM.onPlayerJoined((PlayerJoinedPacket)packet);
        }

        /// <summary>
        /// Rebuilds the list and sorts it in descending order through s2 minus s1, then sets place
        /// to index plus one. For example, scores 50, 80 and 30 get places 2, 1 and 3, and equal
        /// scores still get consecutive places.
        /// </summary>
        private void onTopScoresReceive(TopScoresPacket packet)
        {
            TopScores = new List<ExtendedScoreInfo>();
            foreach (var score in packet.TopScores)
            {
                TopScores.Add(new ExtendedScoreInfo(score));
            }
            TopScores.Sort((s1,s2) => s2.Score - s1.Score);
            foreach (var score in TopScores)
            {
                score.Place = TopScores.IndexOf(score) + 1;
            }
            OnPropertyChanged("TopScores");
        }

        private void onResumePacket(TurnResultPacket packet)
        {
            App.OnlineGameVM.ResumeGame(packet, SelectedGameId);
            App.GotoOnlinePage();
        }

        private void RemoveGame(RemoveGamePacket packet)
        {
            // Removes the first game with a matching id. An unknown id leaves the list unchanged
            // but still raises the notification.
            var game = All_GamesList.Where((g) => g.Id == packet.GameId).FirstOrDefault();
            if (game != null)
                All_GamesList.Remove(game);

            OnPropertyChanged("SelectedGamesList");
        }

        private void onJoinedPacket(JoinedPacket packet)
        {
            App.CreatedGameVM.PrepareToJoin(packet);
            App.GotoCreatedGamePage();
        }

        #endregion

        //Send
        #region Functions

        public void AskGames()
        {
            // Clearing happens before the request, so the list stays empty until a
            // CreatedGamesPacket arrives.
            All_GamesList.Clear();
            App.NetworkManager.Send(new AskCreatedGamesPacket());
            OnPropertyChanged("SelectedGamesList");
        }

        public void SendJoinGame(GameInfo game)
        {
            // CreatedGameVM is reset before the request, so the later JoinedPacket prepares fresh
            // state.
            App.CreatedGameVM.Reset();
            SelectedGameId = game.Id;
            var request = new JoinGamePacket() { JoinGameID = SelectedGameId };
            _netManager.Send(request);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Sets the backing field directly, so no PlayersOnline notification is raised.
            _playersOnline = "";
        }

        public override void Activate(Dispatcher d)
        {
            base.Activate(d);
            // When not connected, only the base activation runs and nothing is requested.
            if (!_netManager.isConnected)
                return;
            // список игр
            AskGames();
            // сколько игроков онлайн
            App.NetworkManager.Send(new IdlePacket());
        }


        public void GetNotifications()
        {
            // Reuses the push channel with this name if it exists. Otherwise it creates, opens and
            // binds a new one to the tile.
            var channel = HttpNotificationChannel.Find("WargeitChannel");
            if (channel == null)
            {
                channel = new HttpNotificationChannel("WargeitChannel");
                channel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
                channel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
                channel.Open();
                channel.BindToShellTile();


                // ChannelUri can still be null right after Open. In that case the address reaches
                // the server later through PushChannel_ChannelUriUpdated.
                if (channel.ChannelUri != null)
                {
                    var packet = new PushNotifyPacket { Url = channel.ChannelUri.ToString() };
                    _netManager.Send(packet);
                }
            }
            else
            {
                channel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
                channel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
                if (channel.ChannelUri != null)
                {
                    var packet = new PushNotifyPacket
                    {
                        Url = channel.ChannelUri.ToString()
                    };
                    _netManager.Send(packet);
                }
            }
        }


        /// <summary>
        /// Sends each updated channel address to the server as a PushNotifyPacket.
        /// </summary>
        void PushChannel_ChannelUriUpdated(object sender, NotificationChannelUriEventArgs e)
        {
            var packet = new PushNotifyPacket
            {
                Url = e.ChannelUri.ToString()
            };
            _netManager.Send(packet);
        }

        void PushChannel_ErrorOccurred(object sender, NotificationChannelErrorEventArgs e)
		{
		}

        #endregion
    }
}
