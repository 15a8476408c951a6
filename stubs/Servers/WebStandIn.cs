// A plain stand-in of the web hosts the app calls (analytics reports, forum feed), served as an HTTP proxy on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
    public class WebStandIn
    {
        private readonly TcpListener _listener;
        private readonly string _feedFile;

        public WebStandIn(int port, string feedFile)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _feedFile = feedFile;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    // Each connection serves a single request and is then closed, since every
                    // answer says Connection: close, with no keep-alive as an HTTP/1.1 server
                    // would normally offer; a chunked request body is not read, because only
                    // Content-Length is looked at.
                    string[] request = ReadLine(stream).Split(' ');
                    int length = 0;
                    bool expect = false;
                    string line;
                    while ((line = ReadLine(stream)).Length > 0)
                    {
                        int colon = line.IndexOf(':');
                        if (colon < 0) continue;
                        string name = line.Substring(0, colon).Trim().ToLowerInvariant(), value = line.Substring(colon + 1).Trim();
                        if (name == "content-length") length = int.Parse(value);
                        if (name == "expect") expect = value.ToLowerInvariant().Contains("100-continue");
                    }
                    if (expect) Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    byte[] body = ReadExactly(stream, length);
                    string method = request[0], target = request.Length > 1 ? request[1] : "/";
                    string path = Uri.TryCreate(target, UriKind.Absolute, out var uri) ? uri.AbsolutePath : target.Split('?')[0];
                    Program.Log("http " + method + " " + target + " (" + body.Length + " bytes)");
                    Answer(stream, method, path, body);
                }
                catch (Exception e)
                {
                    Program.Log("http error: " + e.Message);
                }
            }
        }

        private void Answer(Stream stream, string method, string path, byte[] body)
        {
            if (method == "POST" && path.EndsWith("/aar.do"))
            {
                Program.Log("analytics report received: " + body.Length + " bytes");
                Respond(stream, 200, "OK", "application/octet-stream", new byte[0]);
            }
            else if (method == "GET" && path.TrimEnd('/').EndsWith("/index.php/en/forum/rss") && _feedFile != null && File.Exists(_feedFile))
                Respond(stream, 200, "OK", "application/rss+xml; charset=utf-8", File.ReadAllBytes(_feedFile));
            else
                Respond(stream, 404, "Not Found", "text/plain", Encoding.ASCII.GetBytes("not found"));
        }

        private static void Respond(Stream stream, int code, string reason, string type, byte[] content)
        {
            string head = "HTTP/1.1 " + code + " " + reason + "\r\nContent-Type: " + type + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
            Write(stream, Encoding.ASCII.GetBytes(head));
            Write(stream, content);
            Program.Log("http answered " + code + " (" + content.Length + " bytes)");
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') sb.Append((char)b);
            return sb.ToString();
        }

        private static byte[] ReadExactly(Stream stream, int length)
        {
            var data = new byte[length];
            stream.ReadExactly(data, 0, length);
            return data;
        }
    }
}
