/*
 * Drives the analytics kit the way the app does: Api calls change the active session, and raising
 * Deactivated or Closing on the shared PhoneApplicationService saves it to isolated storage. Each
 * Api.StartSession also starts a report thread that posts saved sessions. Web requests go through
 * the WebRequest proxy to ReportEndpoint, a local listener that records each post and answers with
 * a chosen status. A TraceListener counts the kit's log lines so that Start and Settle can wait
 * for that thread instead of sleeping. The constructor closes and saves whatever an earlier test
 * left active, waits for outstanding posts, and deletes the saved files, so each test begins with
 * an empty store; test parallelisation is turned off for the assembly, so these statics are not
 * shared between tests running at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Phone.Shell;
using Xunit;
using ZalnoRen;
using ZalnoRen.Common;
using ZalnoRen.Models;
using ZalnoRen.Services;

namespace General.Tests
{
    // The analytics kit as App.xaml.cs drives it; reports go to a local endpoint reached as the web proxy.
    public class ZalnoRenTests : IDisposable
    {
        /// <summary>
        /// Static, so one listener and one port serve every test; each test's constructor points
        /// the proxy at it again.
        /// </summary>
        private static readonly ReportEndpoint endpoint = new ReportEndpoint();
        private static readonly LogLines log = new LogLines();

        static ZalnoRenTests()
        {
            // Trace listeners are process-wide; adding this once in the static constructor keeps
            // each log line counted a single time.
            Trace.Listeners.Add(log);
        }

        public ZalnoRenTests()
        {
            // Replaces the unreachable loopback proxy set for the module with this endpoint, so
            // report posts arrive here.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + endpoint.Port);
            // Some tests set 500, so each test starts again from a successful status.
            endpoint.Status = 200;
            // Ends and saves any session an earlier test left active, so the file deletion below
            // also removes it.
            TestSetup.AnalyticsService.RaiseClosing();
            Settle();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                if (store.DirectoryExists(SessionPersistenceManager.BaseDir))
                    foreach (var name in store.GetFileNames(SessionPersistenceManager.BaseDir + "/*"))
                        store.DeleteFile(SessionPersistenceManager.BaseDir + "/" + name);
        }

        public void Dispose()
        {
            Settle();
        }

        [Fact]
        public void ApiCalls_ChangeTheActiveSession_AndWhatIsSavedForIt()
        {
            Start();
            Api.LogEvent("plain");
            Api.LogEvent("withParams", new List<Parameter> { new Parameter("level", "3") });
            Api.LogEvent("timed", true);
            // The wait of 20 ms is what the later check that the timed event's Duration is at
            // least 20 relies on.
            Thread.Sleep(20);
            Api.EndTimedEvent("timed", new List<Parameter> { new Parameter("won", "yes") });
            Api.LogError("boom", new InvalidOperationException());
            Api.LogPageView();
            Api.SetUserId("player1");
            Api.SetAge(30);
            Api.SetGender(Gender.Female);
            Api.SetLocation(55.75, 37.62, 10f);
            // Read before deactivation, because the saved file is looked up by this store name.
            string name = SessionManager.Current.ActiveSession.StoreName;

            TestSetup.AnalyticsService.RaiseDeactivated();

            Session saved = IsolatedStorageUtils.Get<Session>(SessionPersistenceManager.BaseDir, name);
            Assert.Equal("1.0.0.0", saved.AppVersion);
            Assert.Equal("player1", saved.UserId);
            Assert.Equal(Gender.Female, saved.UserGender);
            // SetAge is stored as a birth date counted back from now; only the year is compared,
            // to avoid day-boundary drift.
            Assert.Equal(DateTime.Now.AddYears(-30).Year, saved.UserBirthdate.Year);
            Assert.Equal(37.62, saved.Location.Longitude);
            Assert.Equal(1, saved.PageViewCount);
            // EventLogs and ErrorLogs are non-public, so they are read by reflection through
            // Private.
            var events = Private<List<EventLog>>(saved, "EventLogs");
            Assert.Equal(new[] { "plain", "withParams", "timed" }, events.Select(e => e.Name));
            Assert.Equal("3", events[1].Parameters.Single().Value);
            Assert.True(events[2].Duration >= 20);
            // The timed event had no parameters when it was logged, so "won" shows that
            // EndTimedEvent's parameters are attached to it.
            Assert.Equal(new[] { "won" }, events[2].Parameters.Select(p => p.Name));
            Assert.Equal(1, saved.NumErrors);
            // The error is recorded under the full name of the class that called LogError.
            Assert.Equal(typeof(ZalnoRenTests).FullName, Private<List<ErrorLog>>(saved, "ErrorLogs").Single().Class);
        }

        [Fact]
        public void OutsideUtc_TheSessionTellsItsZone_AndTimesAreSentAsUtcMilliseconds()
        {
            string tz = Environment.GetEnvironmentVariable("TZ");
            // On this runtime the local zone is read from TZ, and ClearCachedData makes
            // TimeZoneInfo.Local pick up the change.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Start();
                // Tokyo is UTC+9, so the session reports "GMT+9".
                Assert.Equal("GMT+9", SessionManager.Current.ActiveSession.TimeZone);
                var stream = new MemoryStream();
                // 09:00:01 local time in Tokyo is 00:00:01 UTC, one second after the Unix epoch,
                // so the raw value written is 1000 milliseconds.
                new CustomBinaryWriter(stream).WriteTalvivikTimeStamp(new DateTime(1970, 1, 1, 9, 0, 1));
                stream.Position = 0;
                Assert.Equal(1000, new CustomBinaryReader(stream).ReadInt64());
                stream.Position = 0;
                // Reading back turns the UTC milliseconds into the same local time again.
                Assert.Equal(new DateTime(1970, 1, 1, 9, 0, 1), new CustomBinaryReader(stream).ReadTalvivikTimeStamp());
            }
            finally
            {
                // Restores the zone and clears the cache again, so later tests see the machine's
                // own zone.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void Deactivated_PausesAndSaves_StartRevivesWithinContinueSeconds_ThenNewSession_ClosingEnds()
        {
            Start();
            // A one-second window in which a paused session can be resumed.
            Api.SetSessionContinueSeconds(1);
            string first = Active();

            TestSetup.AnalyticsService.RaiseDeactivated();
            // Deactivation alone saves the paused session, and it is the only file.
            Assert.Equal(new[] { first }, Saved());
            Start();
            // Started again within the window, the same session comes back.
            Assert.Equal(first, Active());

            TestSetup.AnalyticsService.RaiseDeactivated();
            // The wait of 1.1 s outlasts the one-second window, so the next Start begins a new
            // session.
            Thread.Sleep(1100);
            Start();
            string second = Active();
            Assert.NotEqual(first, second);

            TestSetup.AnalyticsService.RaiseClosing();
            Assert.Contains(second, Saved());
            Start();
            // After Closing, even an immediate Start gives a new session, because Closing ends the
            // session rather than pausing it.
            Assert.NotEqual(second, Active());
        }

        [Fact]
        public void SendingReports_PostsSavedSessionsAsOneReport_DeletesThemOn200_KeepsThemOnFailure()
        {
            Start();
            string first = Active();
            TestSetup.AnalyticsService.RaiseClosing();

            // With 500 the post made at the next Start fails, and the first session must stay on
            // disk.
            endpoint.Status = 500;
            Start();
            string second = Active();
            Assert.Equal(new[] { first }, Saved());
            TestSetup.AnalyticsService.RaiseClosing();

            endpoint.Status = 200;
            // With 200 both saved sessions go in one post and are deleted once it succeeds.
            Start();
            Assert.Empty(Saved());
            // The request goes through a proxy, so the recorded target is the full absolute URI.
            var (path, body) = endpoint.Requests.Last();
            Assert.Equal("http://data.talvivik.com/aar.do", path);
            var report = new ReportHeader();
            report.Read(new CustomBinaryReader(new MemoryStream(body)));
            Assert.Equal("YOUR_FLURRY_API_KEY", report.APIKey);
            Assert.Equal(new[] { first, second }, report.Sessions.Select(s => s.StoreName));
            // The session just started is still active, so it is not part of the report.
            Assert.DoesNotContain(Active(), report.Sessions.Select(s => s.StoreName));
        }

        [Fact]
        public void SavingBeyondMaxSessionsStored_DropsTheOldest()
        {
            // A static setting, restored in finally so later tests keep the limit of 10.
            PersistedSettings.MaxSessionsStored = 2;
            try
            {
                // Failing posts keep every closed session stored, so only the limit can remove
                // one.
                endpoint.Status = 500;
                var names = new List<string>();
                for (int i = 0; i < 3; i++)
                {
                    Start();
                    names.Add(Active());
                    TestSetup.AnalyticsService.RaiseClosing();
                    Thread.Sleep(20);
                }
                // Of three saved sessions under a limit of two, the first is gone and the other
                // two remain in order.
                Assert.Equal(names.Skip(1), Saved());
            }
            finally
            {
                PersistedSettings.MaxSessionsStored = 10;
            }
        }

        // As App.xaml.cs starts it; waits for the report thread it starts and for any post it makes.
        private static void Start()
        {
            // The log keeps lines from every earlier test, so the count before the call is taken
            // and the wait is for it to grow; "Failed to post" covers the run in which the
            // endpoint answers with an error.
            int sends = log.Count("SendReports: End.", "SendReports: Skipped", "Failed to post");
            Api.StartSession("YOUR_FLURRY_API_KEY");
            WaitUntil(() => log.Count("SendReports: End.", "SendReports: Skipped", "Failed to post") > sends);
            Settle();
        }

        private static void Settle()
        {
            // Each line that begins a post is later matched by exactly one line that logs its
            // response, or a null response; equal counts mean no post is still in flight.
            WaitUntil(() => log.Count("Post. URI:") == log.Count("Response is null.", "Response StatusCode:"));
            lock (ReportManager.Current) { } // the callback logs its response under this lock, then deletes
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // After 20 s the assertion fails the test with "timed out" instead of hanging it.
            var deadline = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(10);
            }
        }

        private static string Active() => SessionManager.Current.ActiveSession.StoreName;

        private static string[] Saved() => IsolatedStorageUtils.GetAllFileNames(SessionPersistenceManager.BaseDir, Session.FilePrefix);

        /// <summary>
        /// GetProperty returns null for an unknown name, so a wrong name ends in a
        /// NullReferenceException.
        /// </summary>
        private static T Private<T>(object o, string property) =>
            (T)o.GetType().GetProperty(property, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        internal class LogLines : TraceListener
        {
            private readonly List<string> lines = new List<string>();
            /// <summary>
            /// Write is treated as a whole line so that each piece of text is counted on its own.
            /// </summary>
            public override void Write(string message) => WriteLine(message);
            /// <summary>
            /// The report thread logs while a test reads the count, so both sides lock the list.
            /// </summary>
            public override void WriteLine(string message) { lock (lines) lines.Add(message); }
            /// <summary>
            /// A line that contains several of the parts is still counted once.
            /// </summary>
            public int Count(params string[] parts) { lock (lines) return lines.Count(l => parts.Any(l.Contains)); }
        }

        // A plain HTTP endpoint on 127.0.0.1, used as the proxy: records each request and answers Status.
        private class ReportEndpoint
        {
            /// <summary>
            /// Port 0 lets the system pick a free port; Port is read from the listener after it has
            /// started.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<(string, byte[])> Requests = new List<(string, byte[])>();
            /// <summary>
            /// Volatile because the serving thread reads it while a test thread writes it.
            /// </summary>
            public volatile int Status = 200;
            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public ReportEndpoint()
            {
                listener.Start();
                // A background thread does not keep the test process alive; requests are served
                // one at a time.
                new Thread(() => { while (true) Serve(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();
            }

            private void Serve(TcpClient client)
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var head = new StringBuilder();
                    // The header ends at the first empty line; the body is read separately from
                    // Content-Length.
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                        head.Append((char)stream.ReadByte());
                    string[] lines = head.ToString().Split("\r\n");
                    // Finds a header by name regardless of case and gives null when it is absent.
                    string header(string n) => lines.FirstOrDefault(l => l.StartsWith(n + ":", StringComparison.OrdinalIgnoreCase))?.Substring(n.Length + 1).Trim();
                    // A client that sends this header waits for the interim response before
                    // sending the body, so the body read would otherwise stall.
                    if (header("Expect") == "100-continue")
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    // With no Content-Length the body is taken as empty.
                    var body = new byte[int.Parse(header("Content-Length") ?? "0")];
                    stream.ReadExactly(body);
                    // The first line is the request line; the second space-separated part is its
                    // target.
                    lock (Requests) Requests.Add((lines[0].Split(' ')[1], body));
                    // Connection: close makes each request arrive on a new connection, which
                    // matches serving one client and then disposing it.
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + Status + " X\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                }
            }
        }
    }
}
