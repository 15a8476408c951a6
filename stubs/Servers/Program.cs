// A plain stand-in of the web hosts and the game server the app talks to: starts both on 127.0.0.1.
using System;
using System.IO;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int httpPort = 8080;
            string feed = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--http") httpPort = int.Parse(args[i + 1]);
                else if (args[i] == "--feed") feed = args[i + 1];
            }
            new WebStandIn(httpPort, feed).Start();
            var game = new GameServer(2043);
            game.Start();
            Log("web stand-in on http://127.0.0.1:" + httpPort + " (use as http_proxy), feed: " + (feed ?? "none"));
            Log("game server stand-in on 127.0.0.1:2043; stdin: 'end NICK' ends NICK's game with NICK the winner, 'quit'");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var parts = line.Trim().Split(' ', 2);
                if (parts[0] == "end" && parts.Length == 2) game.EndGameOf(parts[1]);
            }
            if (line == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private static readonly object LogLock = new object();

        public static void Log(string text)
        {
            lock (LogLock) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
        }
    }
}
