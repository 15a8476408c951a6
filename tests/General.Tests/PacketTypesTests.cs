/*
 * Tests that each packet type survives its own serialisation: server-to-client packets are built
 * with Build and read back through PacketParser.Parse, which must pick the right concrete type
 * from the bytes alone, while client-to-server packets are read back by handing the built bytes to
 * the packet's own constructor. Info and AssertInfo form a pair: one builds the shared GameInfo
 * sample and the other checks every field of it except Password, which the tests check on their
 * own. The map-encoding test pins an exact encoded string, so any change to the map format must
 * update it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PacketTypes;
using PacketTypes.Packets;
using PacketTypes.Packets.Authorization;
using PacketTypes.Packets.CreatedGameScreen;
using PacketTypes.Packets.GameHall;
using PacketTypes.Packets.InGame;
using PacketTypes.Packets.Other;
using Xunit;


namespace General.Tests
{
    // The protocol as NetworkManager uses it: Packet.Build to send, PacketParser.Parse on what arrives.
    public class PacketTypesTests
    {
        /// <summary>
        /// A small map shared by the game-info and turn packets, compared byte for byte after the
        /// round trip.
        /// </summary>
        static readonly byte[] Map = { 0, 0, 1, 1, 2, 130, 130, 130, 0 };

        /// <summary>
        /// Assert.IsType checks the exact runtime type, not a base or derived one, so the parser
        /// must choose the same class that built the bytes; on a mismatch or a null result the test
        /// fails here.
        /// </summary>
        static T Receive<T>(Packet sent) where T : Packet
        {
            Packet got = PacketParser.Parse(sent.Build());
            return Assert.IsType<T>(got);
        }

        static GameInfo Info()
        {
            // Password is the empty string here, which is why AssertInfo leaves it out; the
            // open-game case below sets it to null and checks that on its own.
            return new GameInfo { Id = "7", CreatorNick = "ann", MapSize = "3", JoinedPlayersNum = "1", CountriesNum = "4",
                Password = "", CurrentTurn = 2, Type = GameTypes.real, TimeLimit = TimeLimits.fiveMin, userState = UserState.notMoved, WaitForLeavers = true };
        }

        static void AssertInfo(GameInfo i)
        {
            // Both sides are boxed into object arrays and compared element by element, so the
            // order of the two lists must match exactly; enum and bool values compare by value
            // after boxing.
            Assert.Equal(new object[] { "7", "ann", "3", "1", "4", 2, GameTypes.real, TimeLimits.fiveMin, UserState.notMoved, true },
                new object[] { i.Id, i.CreatorNick, i.MapSize, i.JoinedPlayersNum, i.CountriesNum, i.CurrentTurn, i.Type, i.TimeLimit, i.userState, i.WaitForLeavers });
        }

        [Fact]
        public void HallAndRoomPacketsFromTheServerAreRecognised()
        {
            var welcome = Receive<WelcomePacket>(new WelcomePacket { OnlinePlayers = "12", WelcomeMessage = "hi" });
            Assert.Equal("12", welcome.OnlinePlayers);
            Assert.Equal("hi", welcome.WelcomeMessage);

            var games = Receive<CreatedGamesPacket>(new CreatedGamesPacket { CreatedGames = { Info(), Info() } });
            Assert.Equal(2, games.CreatedGames.Count);
            AssertInfo(games.CreatedGames[1]);

            var open = Info();
            // Checks that a missing password comes back as null rather than as an empty string.
            open.Password = null;
            var created = Receive<NewGameCreatedPacket>(new NewGameCreatedPacket { Info = open }).Info;
            AssertInfo(created);
            Assert.Null(created.Password);

            var joined = Receive<JoinedPacket>(new JoinedPacket { Info = Info(), Map = Map });
            AssertInfo(joined.Info);
            Assert.Equal(Map, joined.Map);

            // The constructor takes one PlayerInfo, and Pinfo is read back as a list, so Single
            // also asserts that exactly one player entry was written and parsed.
            var pj = Receive<PlayerJoinedPacket>(new PlayerJoinedPacket(new PlayerInfo { Nick = "bob", Id = "2", IsTurnDone = true, IsPlayerOnline = true }) { isJoined = true });
            Assert.True(pj.isJoined);
            Assert.Equal("bob", pj.Pinfo.Single().Nick);
            Assert.True(pj.Pinfo[0].IsTurnDone && pj.Pinfo[0].IsPlayerOnline);

            Assert.Equal("7", Receive<RemoveGamePacket>(new RemoveGamePacket { GameId = "7" }).GameId);
            Receive<HostNotifyPacket>(new HostNotifyPacket());
            Assert.Equal("33", Receive<OnlinePacket>(new OnlinePacket { PlayersOnline = "33" }).PlayersOnline);
            Assert.Equal("ok", Receive<StatusReportPacket>(new StatusReportPacket { ReportData = "ok" }).ReportData);

            var msg = Receive<MessagePacket>(new MessagePacket { Sender = "ann", Message = "hello all" });
            Assert.Equal(("ann", "hello all"), (msg.Sender, msg.Message));

            var top = Receive<TopScoresPacket>(new TopScoresPacket { TopScores = new List<ScoreInfo> { new ScoreInfo { playerId = "1", playerNick = "ann", Score = 900 } } });
            Assert.Equal(900, top.TopScores.Single().Score);
            Assert.Equal("ann", top.TopScores[0].playerNick);

            // StatData is arbitrary XML; the child's value comes back as the text "5", not as an
            // int.
            var stat = Receive<StatPacket>(new StatPacket { StatData = new XElement("x", new XElement("c", 5)) });
            Assert.Equal("5", stat.StatData.Element("c").Value);
        }

        [Fact]
        public void InGamePacketsFromTheServerAreRecognised()
        {
            var done = Receive<PlayerDonePacket>(new PlayerDonePacket { Pinfo = new PlayerInfo { Nick = "bob", Id = "2", IsTurnDone = true } });
            Assert.Equal("bob", done.Pinfo.Nick);
            Assert.True(done.Pinfo.IsTurnDone);

            var over = Receive<GameOverPacket>(new GameOverPacket { IsWinner = true, Scores = 1234, KilledBy = 3 });
            Assert.Equal((true, 1234, 3), (over.IsWinner, over.Scores, over.KilledBy));
            // A packet built with no fields set must still parse, and IsWinner must default to
            // false.
            Assert.False(Receive<GameOverPacket>(new GameOverPacket()).IsWinner);

            var turn = new TurnResultPacket { Year = 1003, CountryId = 2, mapSize = 3, timeLeft = 60, IsTurnDone = true, Map = Map };
            turn.Eco = new EconomicInfo { Scientists = 1, Soldiers = 2, Ships = 3, Peasants = 4, Money = 5 };
            // SciInfo, Warlords, Neighbours, Events and KilledCountries are never assigned here,
            // only filled, so the TurnResultPacket constructor must create them.
            turn.SciInfo.FreeScientists = 6;
            turn.SciInfo.WartechInfo = new[] { 2, 3, 10, 4 };
            turn.SciInfo.NavtechKoef = 1.5;
            turn.Warlords.Add(new WarlordInfo { type = GenType.Admiral, Id = 9, Age = 40, Morale = 80, Skill = 3, Speed = 2, Units = 50, TargetId = 4, Order = OrdersType.Attack, Name = "Drake" });
            turn.Neighbours.Add(new Neighbour { ID = 4, isSeaNeib = true, Terrytory = 20, Population = 3000 });
            turn.Events.Add(new GameEvent(2, new[] { "EventFight", "4" }, 0xFF0000) { fightResult = new FightInfo { IsSeaFight = true, Attacker = 2, Defender = 4, attBeginUnits = 50, attEndUnits = 30, defBeginUnits = 40, defEndUnits = 0, TerrCaptured = 5 } });
            turn.KilledCountries.AddRange(new[] { 1, 5 });

            var got = Receive<TurnResultPacket>(turn);
            Assert.Equal((1003, 2, 3, 60, true), (got.Year, got.CountryId, got.mapSize, got.timeLeft, got.IsTurnDone));
            Assert.Equal((1, 2, 3, 4, 5), (got.Eco.Scientists, got.Eco.Soldiers, got.Eco.Ships, got.Eco.Peasants, got.Eco.Money));
            Assert.Equal(6, got.SciInfo.FreeScientists);
            Assert.Equal(new[] { 2, 3, 10, 4 }, got.SciInfo.WartechInfo);
            Assert.Equal(1.5, got.SciInfo.NavtechKoef);
            var w = got.Warlords.Single();
            Assert.Equal((GenType.Admiral, 9, 40, 80, 3, 2, 50, 4, OrdersType.Attack, "Drake"), (w.type, w.Id, w.Age, w.Morale, w.Skill, w.Speed, w.Units, w.TargetId, w.Order, w.Name));
            var n = got.Neighbours.Single();
            // isLandNeib is never set, so the expected false shows that an unset flag survives as
            // false rather than being inferred from isSeaNeib.
            Assert.Equal((4, false, true, 20, 3000), (n.ID, n.isLandNeib, n.isSeaNeib, n.Terrytory, n.Population));
            var e = got.Events.Single();
            Assert.Equal((2, 0xFF0000), (e.country, e.color));
            Assert.Equal(new[] { "EventFight", "4" }, e.Info);
            // The fight result's text form follows the fields set above in this order: the sea
            // flag as "sea", attacker 2, defender 4, attacker units 50 then 30, defender units 40
            // then 0, and 5 territory captured.
            Assert.Equal("sea_2_4_50_30_40_0_5", e.fightResult.ToString());
            Assert.Equal(new[] { 1, 5 }, got.KilledCountries);
            Assert.Equal(Map, got.Map);
        }

        [Fact]
        public void MalformedPacketGivesNullAndRaisesParseFailed()
        {
            // Collects the signature argument of every ParseFailed call so the test can count them
            // after parsing.
            var failed = new List<string>();
            ParseFailedEvent handler = (sign, ex) => failed.Add(sign);
            // ParseFailed is a static event, so the handler is removed in finally; otherwise it
            // would stay attached for later tests.
            PacketParser.ParseFailed += handler;
            try
            {
                // Truncated XML; the expected signature, checked below, is the text up to the '='.
                Assert.Null(PacketParser.Parse(System.Text.Encoding.UTF8.GetBytes("<turn year=")));
                // Complete XML whose content the parser still rejects; it must also give null and
                // raise the event.
                Assert.Null(PacketParser.Parse(System.Text.Encoding.UTF8.GetBytes("<joined><gameinfo size=\"2\"/><map>A9</map></joined>")));
                // An empty buffer counts as a failure too, making three events in all.
                Assert.Null(PacketParser.Parse(new byte[0]));
            }
            finally { PacketParser.ParseFailed -= handler; }
            Assert.Equal(3, failed.Count);
            Assert.Equal("<turn year", failed[0]);
        }

        static T Resend<T>(Packet sent) where T : Packet
        {
            // Client packets have no parser entry here; each must have a public constructor taking
            // the built bytes. Activator throws MissingMethodException if it is absent, and wraps
            // any exception the constructor throws in a TargetInvocationException.
            return (T)Activator.CreateInstance(typeof(T), sent.Build());
        }

        [Fact]
        public void ClientPacketsParseBackToTheSameFields()
        {
            var hello = Resend<HelloPacket>(new HelloPacket { PlayerName = "ann", DeviceID = "dev1", Language = "en" });
            // UserProtocolVersion is never set, yet comes back as "1", so the packet supplies its
            // protocol version itself.
            Assert.Equal(("ann", "1", "dev1", "en"), (hello.PlayerName, hello.UserProtocolVersion, hello.DeviceID, hello.Language));

            // Packets with no fields are checked only through their text: Build must start with
            // the signature that RecognizeSignature accepts.
            Assert.StartsWith("-askgames", System.Text.Encoding.UTF8.GetString(new AskCreatedGamesPacket().Build()));
            Assert.True(AskCreatedGamesPacket.RecognizeSignature("-askgames"));

            var create = Resend<CreateGamePacket>(new CreateGamePacket { Info = Info(), Map = Map });
            AssertInfo(create.Info);
            Assert.Equal(Map, create.Map);

            Assert.Equal("7", Resend<JoinGamePacket>(new JoinGamePacket { JoinGameID = "7" }).JoinGameID);
            Assert.True(StartGamePacket.RecognizeSignature(System.Text.Encoding.UTF8.GetString(new StartGamePacket().Build())));
            Assert.Null(new StartGamePacket().IsClientPacket); // the server sends it too
            Assert.True(PassPacket.RecognizeSignature(System.Text.Encoding.UTF8.GetString(new PassPacket().Build())));
            Assert.True(IdlePacket.RecognizeSignature(System.Text.Encoding.UTF8.GetString(new IdlePacket().Build())));
            Assert.True(StatusPacket.RecognizeSignature(System.Text.Encoding.UTF8.GetString(new StatusPacket().Build())));
            Assert.Equal("neo", Resend<ChangeNickPacket>(new ChangeNickPacket { NewNick = "neo" }).NewNick);
            // A URL containing '?' and '=' must survive the encoding unchanged.
            Assert.Equal("http://push/x?a=b", Resend<PushNotifyPacket>(new PushNotifyPacket { Url = "http://push/x?a=b" }).Url);

            var plain = Resend<MessagePacket>(new MessagePacket { Message = "gg" });
            // A message sent with no sender comes back with Sender null rather than empty.
            Assert.Equal((null, "gg"), (plain.Sender, plain.Message));

            var act = new TurnActionsPacket();
            // A negative purchase count, here -2 soldiers, must keep its sign through the round
            // trip.
            act.Eco = new BoughtsInfo { ScientistsBought = 1, SoldiersBought = -2, ShipsBought = 3 };
            act.SciSetups = new ScienceSetups { FreeScientists = 4, PopDensScientists = 1, WartechScientists = 2, ScienceScientists = 3 };
            act.GenOrders.Add(new GenOrder { genId = 5, units = 10, order = OrdersType.Attack, targetId = 2 });
            // Units and targetId are left unset on the second order and are expected back as 0.
            act.GenOrders.Add(new GenOrder { genId = 6, order = OrdersType.Rest });
            act.NewGens.Add(new NewGenInfo { id = 8, type = GenType.Admiral, age = 30, speed = 2, skill = 4, Name = "Nel" });
            act.FiredGens.Add(3);
            var got = Resend<TurnActionsPacket>(act);
            Assert.Equal((1, -2, 3), (got.Eco.ScientistsBought, got.Eco.SoldiersBought, got.Eco.ShipsBought));
            Assert.Equal((4, 1, 2, 3), (got.SciSetups.FreeScientists, got.SciSetups.PopDensScientists, got.SciSetups.WartechScientists, got.SciSetups.ScienceScientists));
            // The orders are compared as tuples in sequence, so their order in the packet must be
            // kept.
            Assert.Equal(new[] { (5, 10, OrdersType.Attack, 2), (6, 0, OrdersType.Rest, 0) }, got.GenOrders.Select(o => (o.genId, o.units, o.order, o.targetId)));
            var ng = got.NewGens.Single();
            Assert.Equal((8, GenType.Admiral, 30, 2, 4, "Nel"), (ng.id, ng.type, ng.age, ng.speed, ng.skill, ng.Name));
            Assert.Equal(new[] { 3 }, got.FiredGens);
        }

        [Fact]
        public void MapEncodingRoundTripsAndRefusesWrongSizes()
        {
            // Sixteen cells; DecodeMap is given 4 and must return exactly these bytes.
            byte[] map = { 0, 0, 0, 3, 3, 129, 129, 129, 129, 0, 2, 2, 2, 2, 2, 2 };
            string code = PacketTypes.Utils.EncodeMap(map);
            // The exact encoded form is pinned, so any change to EncodeMap's output breaks this
            // line.
            Assert.Equal("A3D2b4AC6", code);
            Assert.Equal(map, PacketTypes.Utils.DecodeMap(code, 4));
            // Changing only the final count in the code by one in either direction must make
            // DecodeMap throw, so a code that gives too few or too many cells is refused rather
            // than padded or cut.
            Assert.ThrowsAny<Exception>(() => PacketTypes.Utils.DecodeMap("A3D2b4AC5", 4));
            Assert.ThrowsAny<Exception>(() => PacketTypes.Utils.DecodeMap("A3D2b4AC7", 4));
            // A huge count is also refused; ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => PacketTypes.Utils.DecodeMap("A99999999", 4));
        }
    }
}
