// A plain stand-in of the game's server: frames packets as NetworkManager does and keeps players, games and rooms (no game logic).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PacketTypes;
using PacketTypes.Packets;
using PacketTypes.Packets.Authorization;
using PacketTypes.Packets.CreatedGameScreen;
using PacketTypes.Packets.GameHall;
using PacketTypes.Packets.InGame;
using PacketTypes.Packets.Other;

namespace Servers
{
    public class GameServer
    {
        private class Client
        {
            public NetworkStream Stream;
            public string Id = "", Nick = "?";
            public bool Greeted;
            public Room Game;
        }

        private class Seat
        {
            public Client Conn;
            public string Id, Nick;
            public int Country;
            public bool Done, Left;
            public EconomicInfo Eco = new EconomicInfo();
            public ScienceInfo Sci = new ScienceInfo();
            public List<WarlordInfo> Gens = new List<WarlordInfo>();
        }

        private class Room
        {
            public GameInfo Info;
            public byte[] Map;
            public List<Seat> Seats = new List<Seat>();
            public bool Started;
            public IEnumerable<Seat> Playing { get { return Seats.Where(s => !s.Left); } }
        }

        private readonly TcpListener _listener;
        private readonly object _sync = new object();
        private readonly List<Client> _clients = new List<Client>();
        private readonly List<Room> _rooms = new List<Room>();
        private readonly Dictionary<string, ScoreInfo> _scores = new Dictionary<string, ScoreInfo>();
        private int _lastGameId;

        public GameServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = new Client { Stream = _listener.AcceptTcpClient().GetStream() };
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        // Each frame: two length bytes (high byte first), then the packet's bytes.
        private void Serve(Client c)
        {
            lock (_sync) _clients.Add(c);
            Program.Log("game: client connected");
            try
            {
                var head = new byte[2];
                while (true)
                {
                    c.Stream.ReadExactly(head, 0, 2);
                    var data = new byte[(head[0] << 8) + head[1]];
                    c.Stream.ReadExactly(data, 0, data.Length);
                    Program.Log("game <- " + c.Nick + ": " + Flat(data));
                    lock (_sync) Handle(c, data);
                }
            }
            catch (Exception e)
            {
                Program.Log("game: " + c.Nick + " disconnected (" + e.GetType().Name + ")");
            }
            lock (_sync)
            {
                _clients.Remove(c);
                if (c.Game != null) Leave(c, !c.Game.Started);
            }
            c.Stream.Close();
        }

        private static string Flat(byte[] data)
        {
            return System.Text.RegularExpressions.Regex.Replace(Encoding.UTF8.GetString(data), @">\s+<", "><");
        }

        private void Send(Client c, Packet packet)
        {
            if (c == null) return;
            byte[] data = packet.Build();
            if (data.Length > 0xFFFF) { Program.Log("game: packet too long for a frame, dropped"); return; }
            Program.Log("game -> " + c.Nick + ": " + Flat(data));
            try
            {
                c.Stream.Write(new[] { (byte)(data.Length >> 8), (byte)(data.Length & 0xFF) }.Concat(data).ToArray());
            }
            catch (Exception e)
            {
                Program.Log("game: send to " + c.Nick + " failed (" + e.Message + ")");
            }
        }

        // PacketParser knows only server packets: client packets are told apart by their signatures in the same way.
        private void Handle(Client c, byte[] data)
        {
            string sign = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 10));
            try
            {
                if (HelloPacket.RecognizeSignature(sign)) OnHello(c, new HelloPacket(data));
                else if (AskCreatedGamesPacket.RecognizeSignature(sign)) Send(c, GamesFor(c));
                else if (CreateGamePacket.RecognizeSignature(sign)) OnCreate(c, new CreateGamePacket(data));
                else if (JoinGamePacket.RecognizeSignature(sign)) OnJoin(c, new JoinGamePacket(data).JoinGameID);
                else if (MessagePacket.RecognizeSignature(sign)) OnMessage(c, new MessagePacket(data));
                else if (ChangeNickPacket.RecognizeSignature(sign)) OnNewNick(c, new ChangeNickPacket(data).NewNick);
                else if (IdlePacket.RecognizeSignature(sign)) Send(c, new OnlinePacket { PlayersOnline = Online().ToString() });
                else if (PlayerJoinedPacket.RecognizeSignature(sign)) { if (!new PlayerJoinedPacket(data).isJoined && c.Game != null) Leave(c, true); }
                else if (StartGamePacket.RecognizeSignature(sign)) OnStart(c);
                else if (TurnActionsPacket.RecognizeSignature(sign)) OnDone(c, new TurnActionsPacket(data));
                else if (PassPacket.RecognizeSignature(sign)) OnDone(c, null);
                else if (StatusPacket.RecognizeSignature(sign) || PushNotifyPacket.RecognizeSignature(sign)) { }
                else Program.Log("game: unknown packet");
            }
            catch (Exception e)
            {
                Program.Log("game: packet failed: " + e);
            }
        }

        private int Online()
        {
            return _clients.Count(x => x.Greeted);
        }

        private void OnHello(Client c, HelloPacket hello)
        {
            c.Id = hello.DeviceID ?? "";
            c.Nick = hello.PlayerName ?? "?";
            c.Greeted = true;
            if (!_scores.ContainsKey(c.Id)) _scores[c.Id] = new ScoreInfo { playerId = c.Id, playerNick = c.Nick };
            Send(c, new WelcomePacket { OnlinePlayers = Online().ToString(), WelcomeMessage = "" });
            Send(c, new TopScoresPacket { TopScores = _scores.Values.ToList() });
        }

        private static GameInfo Copy(GameInfo info, UserState state)
        {
            var copy = new GameInfo();
            copy.Parse(info.Build());
            copy.userState = state;
            return copy;
        }

        private CreatedGamesPacket GamesFor(Client c)
        {
            var packet = new CreatedGamesPacket();
            foreach (var room in _rooms)
            {
                var seat = room.Playing.FirstOrDefault(s => s.Id == c.Id);
                packet.CreatedGames.Add(Copy(room.Info, seat == null ? UserState.notJoin : seat.Done ? UserState.Moved : UserState.notMoved));
            }
            return packet;
        }

        private static PlayerInfo InfoOf(Seat s)
        {
            return new PlayerInfo { Id = s.Id, Nick = s.Nick, IsTurnDone = s.Done, IsPlayerOnline = s.Conn != null };
        }

        private void ToRoom(Room room, Func<Packet> packet, Client except = null)
        {
            foreach (var s in room.Seats.Where(s => s.Conn != null && s.Conn != except)) Send(s.Conn, packet());
        }

        private void OnCreate(Client c, CreateGamePacket create)
        {
            if (c.Game != null) Leave(c, true);
            var info = create.Info;
            info.Id = (++_lastGameId).ToString();
            info.CreatorNick = c.Nick;
            info.Password = info.Password ?? "";
            info.CurrentTurn = 0;
            var room = new Room { Info = info, Map = create.Map };
            _rooms.Add(room);
            room.Seats.Add(new Seat { Conn = c, Id = c.Id, Nick = c.Nick });
            info.JoinedPlayersNum = "1";
            c.Game = room;
            foreach (var other in _clients.Where(x => x.Greeted)) Send(other, new NewGameCreatedPacket { Info = Copy(info, other == c ? UserState.notMoved : UserState.notJoin) });
            Send(c, new JoinedPacket { Info = Copy(info, UserState.notMoved), Map = room.Map });
            Send(c, new HostNotifyPacket());
        }

        private void OnJoin(Client c, string id)
        {
            var room = _rooms.FirstOrDefault(r => r.Info.Id == id);
            if (room == null) { Send(c, new RemoveGamePacket { GameId = id }); return; }
            var seat = room.Playing.FirstOrDefault(s => s.Id == c.Id && (s.Conn == null || s.Conn == c || !_clients.Contains(s.Conn)));
            if (seat == null && (room.Started || room.Seats.Count >= Convert.ToInt32(room.Info.CountriesNum)))
            {
                Send(c, new MessagePacket { Message = room.Started ? "The game has already started." : "The game is full." });
                return;
            }
            if (c.Game != null && c.Game != room) Leave(c, true);
            if (seat == null) room.Seats.Add(seat = new Seat { Id = c.Id, Nick = c.Nick });
            seat.Conn = c;
            c.Game = room;
            room.Info.JoinedPlayersNum = room.Seats.Count.ToString();
            if (room.Started)
            {
                Send(c, TurnFor(room, seat));
                ToRoom(room, () => new PlayerJoinedPacket { isJoined = true, Pinfo = room.Seats.Select(InfoOf).ToList() });
                return;
            }
            Send(c, new JoinedPacket { Info = Copy(room.Info, UserState.notMoved), Map = room.Map });
            if (room.Seats[0] == seat) Send(c, new HostNotifyPacket());
            ToRoom(room, () => new PlayerJoinedPacket { isJoined = true, Pinfo = room.Seats.Select(InfoOf).ToList() });
        }

        private void OnMessage(Client c, MessagePacket message)
        {
            var others = c.Game != null ? c.Game.Seats.Select(s => s.Conn) : _clients.Where(x => x.Greeted && x.Game == null);
            foreach (var other in others.Where(x => x != null && x != c).ToList())
                Send(other, new MessagePacket { Sender = c.Nick, Message = message.Message });
        }

        private void OnNewNick(Client c, string nick)
        {
            c.Nick = nick;
            if (_scores.ContainsKey(c.Id)) _scores[c.Id].playerNick = nick;
            foreach (var s in _rooms.SelectMany(r => r.Seats).Where(s => s.Id == c.Id)) s.Nick = nick;
            if (c.Game != null && c.Game.Seats[0].Id == c.Id) c.Game.Info.CreatorNick = nick;
        }

        // Leaving a room drops the seat; leaving a started game gives it up (left) or only goes offline (a lost connection).
        private void Leave(Client c, bool giveUp)
        {
            var room = c.Game;
            c.Game = null;
            var seat = room.Seats.FirstOrDefault(s => s.Conn == c);
            if (seat == null) return;
            seat.Conn = null;
            if (!room.Started)
            {
                bool wasHost = room.Seats[0] == seat;
                room.Seats.Remove(seat);
                room.Info.JoinedPlayersNum = room.Seats.Count.ToString();
                if (room.Seats.Count == 0) { RemoveRoom(room); return; }
                if (wasHost) Send(room.Seats[0].Conn, new HostNotifyPacket());
            }
            else seat.Left = giveUp;
            ToRoom(room, () => new PlayerJoinedPacket(InfoOf(seat)) { isJoined = false });
            if (!room.Started) return;
            var playing = room.Playing.ToList();
            if (playing.Count == 1 && room.Seats.Count > 1) EndGame(room, playing[0]);
            else if (playing.Count == 0) RemoveRoom(room);
            else TryNextTurn(room);
        }

        private void RemoveRoom(Room room)
        {
            _rooms.Remove(room);
            foreach (var s in room.Seats.Where(s => s.Conn != null)) s.Conn.Game = null;
            foreach (var other in _clients.Where(x => x.Greeted)) Send(other, new RemoveGamePacket { GameId = room.Info.Id });
        }

        public void EndGameOf(string nick)
        {
            lock (_sync)
            {
                var room = _rooms.FirstOrDefault(r => r.Started && r.Playing.Any(s => s.Nick == nick));
                if (room == null) Program.Log("game: no started game with " + nick);
                else EndGame(room, room.Playing.First(s => s.Nick == nick));
            }
        }

        // Plain scores: the figures the app's own defeat score uses that the stand-in knows (map size, years, countries).
        private void EndGame(Room room, Seat winner)
        {
            int scores = Math.Min(Convert.ToInt32(room.Info.MapSize) + 2 * room.Info.CurrentTurn + 7 * Convert.ToInt32(room.Info.CountriesNum), 1000);
            foreach (var s in room.Playing)
            {
                bool won = s == winner;
                if (_scores.ContainsKey(s.Id)) _scores[s.Id].Score += won ? scores : 0;
                Send(s.Conn, new GameOverPacket { IsWinner = won, Scores = scores, KilledBy = won ? 0 : winner.Country });
            }
            RemoveRoom(room);
        }

        private void OnStart(Client c)
        {
            var room = c.Game;
            if (room == null || room.Started || room.Seats[0].Conn != c) return;
            room.Started = true;
            room.Info.CurrentTurn = 1;
            for (int i = 0; i < room.Seats.Count; i++)
            {
                var s = room.Seats[i];
                s.Country = i + 1;
                s.Eco.Peasants = (int)(0.9 * room.Map.Count(b => b == s.Country));
                s.Eco.Money = StartMoney;
                s.Sci.PopDensInfo[0] = s.Sci.PopGrowInfo[0] = s.Sci.FinanceInfo[0] = s.Sci.AgriculInfo[0] = 1;
                s.Sci.FisheryInfo[0] = s.Sci.WartechInfo[0] = s.Sci.NavtechInfo[0] = s.Sci.SciPotnInfo[0] = 1;
                s.Sci.PopDensKoef = s.Sci.AgriculKoef = s.Sci.FisheryKoef = s.Sci.WartechKoef = s.Sci.NavtechKoef = s.Sci.SciPotnKoef = 1;
                s.Sci.PopGrowKoef = 4;
                s.Sci.FinanceKoef = 10;
            }
            foreach (var s in room.Seats.Where(s => s.Conn != null)) Send(s.Conn, TurnFor(room, s));
        }

        // Plain starting purse: the stand-in has no economy of its own, so each country gets this once.
        private const int StartMoney = 10000;

        private static int TimeLeft(TimeLimits limit)
        {
            return limit == TimeLimits.fiveMin ? 300 : limit == TimeLimits.oneMin ? 60 : 0;
        }

        private TurnResultPacket TurnFor(Room room, Seat s)
        {
            return new TurnResultPacket
            {
                Year = room.Info.CurrentTurn, CountryId = s.Country, mapSize = Convert.ToInt32(room.Info.MapSize), Map = room.Map,
                timeLeft = TimeLeft(room.Info.TimeLimit), IsTurnDone = s.Done, Eco = s.Eco, SciInfo = s.Sci, Warlords = s.Gens,
                Neighbours = NeighboursOf(room, s.Country), Events = new List<GameEvent>()
            };
        }

        // Neighbours read off the map: cells side by side of two countries; both sea (>= 128) makes a sea neighbour.
        private static List<Neighbour> NeighboursOf(Room room, int country)
        {
            int size = Convert.ToInt32(room.Info.MapSize);
            var found = new Dictionary<int, Neighbour>();
            Func<byte, int> owner = b => b >= 128 ? b - 128 : b;
            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                    foreach (var (di, dj) in new[] { (0, 1), (1, 0), (0, -1), (-1, 0) })
                    {
                        int ni = i + di, nj = j + dj;
                        if (ni < 0 || nj < 0 || ni >= size || nj >= size) continue;
                        byte a = room.Map[i * size + j], b = room.Map[ni * size + nj];
                        int other = owner(b);
                        if (owner(a) != country || other == country || other == 0) continue;
                        if (!found.TryGetValue(other, out var n))
                        {
                            var seat = room.Seats.FirstOrDefault(x => x.Country == other);
                            int land = room.Map.Count(x => x == other);
                            found[other] = n = new Neighbour { ID = other, Terrytory = land, Population = seat != null ? seat.Eco.Peasants : (int)(0.9 * land) };
                        }
                        if (a >= 128 && b >= 128) n.isSeaNeib = true; else n.isLandNeib = true;
                    }
            return found.Values.OrderBy(n => n.ID).ToList();
        }

        // Actions (or a pass, with none) mark the player done; when all are, every player gets the next turn.
        private void OnDone(Client c, TurnActionsPacket actions)
        {
            var room = c.Game;
            var seat = room == null ? null : room.Seats.FirstOrDefault(s => s.Conn == c);
            if (seat == null || !room.Started || seat.Done) return;
            if (actions != null) Apply(seat, actions, Convert.ToInt32(room.Info.MapSize));
            seat.Done = true;
            ToRoom(room, () => new PlayerDonePacket { Pinfo = InfoOf(seat) });
            TryNextTurn(room);
        }

        private void TryNextTurn(Room room)
        {
            if (room.Playing.Any(s => !s.Done && (s.Conn != null || room.Info.WaitForLeavers))) return;
            room.Info.CurrentTurn++;
            foreach (var s in room.Seats) s.Done = false;
            foreach (var s in room.Seats.Where(s => s.Conn != null)) Send(s.Conn, TurnFor(room, s));
        }

        // Plain bookkeeping of what the player bought, hired, fired and ordered, at the prices the app charges.
        private static void Apply(Seat s, TurnActionsPacket a, int mapSize)
        {
            int sci = a.Eco.ScientistsBought, sol = a.Eco.SoldiersBought, ship = a.Eco.ShipsBought;
            s.Eco.Money -= 100 * Math.Max(sci, 0) + 100 * Math.Max(sol, 0) + (ship > 0 ? 1500 : 500) * ship;
            s.Eco.Peasants -= sci + sol + 10 * ship;
            Func<GenType, int> held = t => s.Gens.Where(g => g.type == t).Sum(g => g.Units);
            int soldiers = s.Eco.Soldiers + sol + held(GenType.General), ships = s.Eco.Ships + ship + held(GenType.Admiral);
            s.Gens.RemoveAll(g => a.FiredGens.Contains(g.Id));
            foreach (var n in a.NewGens)
            {
                double scale = 0.01 * mapSize;
                s.Eco.Money -= (int)(scale * scale * 5000 * (n.skill + 4.0 * Math.Sqrt(n.skill * n.speed) + n.speed) / n.age);
                s.Gens.Add(new WarlordInfo { type = n.type, Id = n.id, Age = n.age, Skill = n.skill, Speed = n.speed, Morale = 100, Name = n.Name ?? "", Order = OrdersType.Rest });
            }
            foreach (var o in a.GenOrders)
            {
                var g = s.Gens.FirstOrDefault(x => x.Id == o.genId);
                if (g == null) continue;
                g.Units = o.units;
                g.Order = o.order;
                g.TargetId = o.targetId;
            }
            s.Eco.Soldiers = soldiers - held(GenType.General);
            s.Eco.Ships = ships - held(GenType.Admiral);
            var p = a.SciSetups;
            s.Sci.FreeScientists = p.FreeScientists;
            int[] busy = { p.PopDensScientists, p.PopGrowScientists, p.FinanceScientists, p.AgriculScientists, p.FisheryScientists, p.WartechScientists, p.NavtechScientists, p.ScienceScientists };
            int[][] branches = { s.Sci.PopDensInfo, s.Sci.PopGrowInfo, s.Sci.FinanceInfo, s.Sci.AgriculInfo, s.Sci.FisheryInfo, s.Sci.WartechInfo, s.Sci.NavtechInfo, s.Sci.SciPotnInfo };
            for (int i = 0; i < busy.Length; i++) branches[i][1] = busy[i];
            s.Eco.Scientists = p.FreeScientists + busy.Sum();
        }
    }
}
