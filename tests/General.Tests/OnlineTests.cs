using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using PacketTypes;
using PacketTypes.Packets;
using PacketTypes.Packets.Authorization;
using PacketTypes.Packets.CreatedGameScreen;
using PacketTypes.Packets.GameHall;
using PacketTypes.Packets.InGame;
using PacketTypes.Packets.Other;
using PhoneHost;
using Xunit;

namespace General.Tests
{
    // The app plays online against the game server stand-in (in this process, on 127.0.0.1:2043) with a second player on a raw socket.
    public class OnlineTests : IDisposable
    {
        /// <summary>
        /// Static, so one server serves every test in the class and keeps running between them.
        /// </summary>
        private static readonly Servers.GameServer Server = StartServer();

        private static Servers.GameServer StartServer()
        {
            var server = new Servers.GameServer(2043);
            server.Start();
            return server;
        }

        private readonly PhoneApplicationFrame frame;

        public OnlineTests()
        {
            // Reading Server runs the static initializer, so the server is listening before any
            // test connects.
            Assert.NotNull(Server);
            frame = Program.Start().RootFrame;
            // Drops any connection left by an earlier test, because the hall view model is static
            // on App.
            App.OnlineHallVM.Disconnect();
            // Every test starts from the local server and the nick Tester. Tests that change the
            // address set it back.
            IsolatedStorageSettings.ApplicationSettings["LastServerIP"] = "127.0.0.1";
            IsolatedStorageSettings.ApplicationSettings["PlayerNick"] = "Tester";
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public void Dispose()
        {
            // Clears the online state, so the next test's app starts offline.
            App.OnlineHallVM.Disconnect();
            GameClasses.Game.IsOnline = false;
        }

        [Fact]
        public void HallListsAGameThenChatNickJoinAndLeaveRoom()
        {
            GoOnline();
            using var raw = new RawPlayer("Rawy");
            raw.Send(new MessagePacket { Message = "hi hall" });
            // The nick becomes Tester2 before chatting, and the raw player must see the message
            // under the new nick.
            Do("select MainPivot 1", "type NickTB Tester2", "tap NickBtn", "type ChatMessageTB hello", "tap SendBtn");
            Until("Rawy: hi hall");
            var m = raw.Next<MessagePacket>();
            Assert.Equal("Tester2: hello", m.Sender + ": " + m.Message);

            // A game created by the raw player appears in the app's list as Rawy, with one of two
            // places taken.
            raw.Send(new CreateGamePacket { Info = NewInfo(), Map = Map() });
            Do("select MainPivot 0");
            Until("GamesLB: ListBox [0: Rawy(1/2)");
            // Joining puts both players in the room, and the raw player gets a PlayerJoinedPacket
            // naming Tester2.
            Do("select GamesLB 0");
            Until("PlayersLB: ListBox [0: Tester2 | 1: Rawy]");
            Assert.Contains(raw.Next<PlayerJoinedPacket>().Pinfo, p => p.Nick == "Tester2");
            raw.Send(new MessagePacket { Message = "hi room" });
            Until("Rawy: hi room");
            // Leaving sends the raw player a PlayerJoinedPacket with isJoined false.
            Do("tap LeaveBtn");
            Until("== OnlineHallPage");
            Assert.False(raw.Next<PlayerJoinedPacket>().isJoined);
            Do("back");
            Until("== MainPage");
        }

        [Fact]
        public void TurnAppliesWhatWasBoughtThenChatPassAndDefeat()
        {
            using var raw = StartedGame();
            raw.Send(new MessagePacket { Message = "gg" });
            Do("type ChatMessageTB2 hi game", "tap SendBtn2");
            Until("Rawy: gg");
            Assert.Equal("hi game", raw.Next<MessagePacket>().Message);
            // Twenty soldiers are bought, then NextButton reports this player as done to the raw
            // player.
            Do("select MainPivot 2", "type SoldierSlider.ValSlider 20", "tap SoldierSlider.OkBtn", "tap NextButton");
            Assert.Equal("Tester", raw.Next<PlayerDonePacket>().Pinfo.Nick);
            // The raw player passes, which ends the year for both. The new turn must show the
            // soldiers bought.
            raw.Send(new PassPacket());
            Until("YearTB: TextBlock \"2 Year\"");
            Assert.Equal(2, raw.Next<TurnResultPacket>().Year);
            Do("select MainPivot 1");
            Until("SoldiersTB: TextBlock \"20\"");

            // Ending the game for Rawy on the server puts the app on DefeatPage, and LoseButton
            // leads back to the hall.
            Server.EndGameOf("Rawy");
            Until("== DefeatPage");
            Do("tap LoseButton");
            Until("== OnlineHallPage");
            Do("back");
        }

        [Fact]
        public void LeavingAGameGivesItToTheOther()
        {
            using var raw = StartedGame();
            // Leaving the started game with back hands the win to the raw player.
            Do("back");
            Until("== OnlineHallPage");
            Assert.True(raw.Next<GameOverPacket>().IsWinner);
            Do("back");
        }

        [Fact]
        public void AServerThatCannotBeReachedIsToldAndLeadsToMainPage()
        {
            // An address the app is expected to fail to reach. The failure is written to the
            // console, which is captured for the check.
            IsolatedStorageSettings.ApplicationSettings["LastServerIP"] = "127.0.0.2";
            var said = new StringWriter();
            var console = Console.Out;
            Console.SetOut(said);
            try
            {
                Do("tap Online");
                Until("== MainPage");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Can't connect to server", said.ToString());
            Assert.False(GameClasses.Game.IsOnline);
            IsolatedStorageSettings.ApplicationSettings["LastServerIP"] = "127.0.0.1";
            // With the address set back, the app must still be able to go online after the
            // failure.
            GoOnline();
        }

        [Fact]
        public void PacketsOfTwoBytesAndEmptyOnesAreReadPast()
        {
            var message = new MessagePacket { Sender = "Srv", Message = "after" }.Build();
            // Three frames with big-endian lengths: one of two bytes, one empty, then the chat
            // message. The app must read past the first two and show the message.
            using var server = ServerThatSends(new byte[] { 0, 2, (byte)'-', (byte)'x', 0, 0, (byte)(message.Length >> 8), (byte)message.Length }.Concat(message).ToArray());
            Do("tap Online", "select MainPivot 1");
            Until("Srv: after");
        }

        [Fact]
        public void AfterTheServerDroppedTheAppItTalksOnANewConnection()
        {
            // The one-shot server reads the hello, sends nothing and closes. Two chats are sent
            // into the dropped connection, after which the app is back on MainPage.
            using (ServerThatSends(new byte[0]))
            {
                GoOnline();
                Do("select MainPivot 1", "type ChatMessageTB one", "tap SendBtn", "type ChatMessageTB two", "tap SendBtn");
                Until("== MainPage");
            }
            // Back on the in-process server, a new connection must carry chat again.
            IsolatedStorageSettings.ApplicationSettings["LastServerIP"] = "127.0.0.1";
            using var raw = new RawPlayer("Rawy");
            GoOnline();
            raw.Send(new MessagePacket { Message = "hi again" });
            Do("select MainPivot 1");
            Until("Rawy: hi again");
        }

        // A server on another loopback address: it reads the app's hello, sends these bytes and closes the connection.
        private static TcpListener ServerThatSends(byte[] bytes)
        {
            // Points the app at the same address the listener binds.
            IsolatedStorageSettings.ApplicationSettings["LastServerIP"] = "127.0.0.3";
            var listener = new TcpListener(System.Net.IPAddress.Parse("127.0.0.3"), 2043);
            listener.Start();
            // Accepts one client only, reads its hello, then writes the bytes, so they arrive
            // after the app's first packet. Disposing the returned listener stops it.
            listener.AcceptTcpClientAsync().ContinueWith(t =>
            {
                using var client = t.Result;
                var s = client.GetStream();
                var head = new byte[2];
                s.ReadExactly(head, 0, 2);
                // The length comes high byte first: bytes 1 and 44 give 300.
                s.ReadExactly(new byte[(head[0] << 8) + head[1]]);
                s.Write(bytes);
            });
            return listener;
        }

        // The app creates a two-country game, the raw player joins it, the app starts it: both are on their first turn.
        private RawPlayer StartedGame()
        {
            var raw = new RawPlayer("Rawy");
            GoOnline();
            Do("tap CreateRandomBtn", "type CountryNumSlider 2", "tap GenerateMapBtn");
            Until("NextBtn: Button \"Next\"\n");
            Do("tap NextBtn");
            // The raw player waits for the game to be announced and joins it by its ID.
            raw.Send(new JoinGamePacket { JoinGameID = raw.Next<NewGameCreatedPacket>().Info.Id });
            Until("PlayersLB: ListBox [0: Tester | 1: Rawy]");
            Do("tap StartBtn");
            Until("YearTB: TextBlock \"1 Year\"");
            var turn = raw.Next<TurnResultPacket>();
            // The raw player is country 2, and the map it receives has cells of that country.
            Assert.Equal(2, turn.CountryId);
            Assert.Contains((byte)2, turn.Map);
            return raw;
        }

        private void GoOnline()
        {
            Do("tap Online");
            Until("StateTB: TextBlock \"Connected\"");
        }

        private void Do(params string[] commands)
        {
            foreach (var c in commands) Program.Do(frame, c);
        }

        private void Until(string text)
        {
            var time = Stopwatch.StartNew();
            // Runs the UI dispatcher until the text shows or ten seconds pass. Carriage returns
            // are dropped so that expectations written with \n match. The assert then fails with
            // the screen text if the wait timed out.
            Dispatcher.UI.Run(() => Program.Show(frame).Replace("\r", "").Contains(text) || time.Elapsed > TimeSpan.FromSeconds(10));
            Assert.Contains(text, Program.Show(frame).Replace("\r", ""));
        }

        private static GameInfo NewInfo()
        {
            return new GameInfo { Id = "", JoinedPlayersNum = "0", MapSize = "30", TimeLimit = TimeLimits.nolimit, Password = "", Type = GameTypes.random, CreatorNick = "Rawy", CountriesNum = "2" };
        }

        // Sea along the top row, country 1 on the left, country 2 on the right.
        private static byte[] Map()
        {
            // 900 cells for a 30 by 30 map in row order. The first 30 are row 0. After that,
            // columns 0 to 14 give 1 and columns 15 to 29 give 2, so cell 47 (row 1, column 17) is
            // 2.
            return Enumerable.Range(0, 900).Select(i => (byte)(i < 30 ? 0 : i % 30 < 15 ? 1 : 2)).ToArray();
        }

        // A second player on a raw socket, framing packets as the app does (two length bytes, then the packet).
        private sealed class RawPlayer : IDisposable
        {
            /// <summary>
            /// Connects when the player is constructed, so the server must already be listening.
            /// </summary>
            private readonly TcpClient tcp = new TcpClient("127.0.0.1", 2043);
            private readonly BlockingCollection<Packet> received = new BlockingCollection<Packet>();

            public RawPlayer(string nick)
            {
                // Reads frames on a background thread, so the reader doesn't keep the process
                // alive. When the socket closes or a packet fails to parse, the exception ends the
                // loop quietly.
                new Thread(() =>
                {
                    try
                    {
                        var s = tcp.GetStream();
                        var head = new byte[2];
                        while (true)
                        {
                            s.ReadExactly(head, 0, 2);
                            var data = new byte[(head[0] << 8) + head[1]];
                            s.ReadExactly(data, 0, data.Length);
                            received.Add(PacketParser.Parse(data));
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
                // Sends the hello and waits for the welcome, so a constructed player is already
                // logged in.
                Send(new HelloPacket { PlayerName = nick, DeviceID = "raw-" + nick, Language = "en" });
                Next<WelcomePacket>();
            }

            public void Send(Packet packet)
            {
                var data = packet.Build();
                // The length prefix comes high byte first, in the same framing the app uses.
                tcp.GetStream().Write(new[] { (byte)(data.Length >> 8), (byte)data.Length }.Concat(data).ToArray());
            }

            // The next packet of that type, skipping the others.
            public T Next<T>() where T : Packet
            {
                // Each wait is up to ten seconds. Packets of other types are taken and dropped, so
                // a later Next can't see them.
                while (received.TryTake(out var p, TimeSpan.FromSeconds(10)))
                    if (p is T t) return t;
                throw new TimeoutException("no " + typeof(T).Name);
            }

            public void Dispose()
            {
                tcp.Dispose();
            }
        }
    }
}
