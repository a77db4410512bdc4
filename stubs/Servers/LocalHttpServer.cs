// Stand-in servers' common part: a small HTTP/1.1 server on 127.0.0.1, on a port chosen at start.
// It also answers requests sent to it as a proxy (absolute URLs in the request line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
    public class HttpRequestData
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body;
    }

    public abstract class LocalHttpServer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Thread thread;
        volatile bool running = true;

        protected LocalHttpServer()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>The server's own address, ending with a slash.</summary>
        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        /// <summary>Answers one request with a status code and a body.</summary>
        protected abstract KeyValuePair<int, string> Handle(HttpRequestData request);

        void Serve()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                using (client)
                {
                    try
                    {
                        Answer(client.GetStream());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        void Answer(NetworkStream stream)
        {
            var request = new HttpRequestData();
            var requestLine = ReadLine(stream).Split(' ');
            request.Method = requestLine[0];
            var target = requestLine[1];
            Uri absolute;
            request.Path = Uri.TryCreate(target, UriKind.Absolute, out absolute) ? absolute.AbsolutePath : target.Split('?')[0];
            string line;
            while ((line = ReadLine(stream)).Length > 0)
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                    request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string length;
            var body = new byte[request.Headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            for (int read = 0; read < body.Length;)
                read += stream.Read(body, read, body.Length - read);
            request.Body = Encoding.UTF8.GetString(body);

            KeyValuePair<int, string> answer;
            lock (this)
                answer = Handle(request);
            var content = Encoding.UTF8.GetBytes(answer.Value ?? string.Empty);
            var head = Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.1 {0} {1}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                answer.Key, answer.Key == 200 ? "OK" : "Error", content.Length));
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
        }

        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }

        public void Dispose()
        {
            running = false;
            listener.Stop();
        }
    }
}
