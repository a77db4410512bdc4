// Stand-in servers' common part: a small HTTP/1.1 server on 127.0.0.1, on a port chosen at start.
// It also answers requests sent to it as a proxy (absolute URLs in the request line), and
// requests for https addresses inside a CONNECT tunnel, with its own self-signed certificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Servers
{
    /// <summary>
    /// Each server starts listening on a free loopback port when it is constructed, then serves one
    /// connection at a time on a background thread until Dispose stops the listener. A connection
    /// carries one request. Answer parses the request line and headers into HttpRequestData,
    /// keeping only the path of an absolute proxy URL and dropping any query. For CONNECT it
    /// replies 200, wraps the stream in TLS with Certificate and parses one more request from
    /// inside, marked Secure. The body is read up to Content-Length, Handle runs under a lock on
    /// the server, and every reply closes the connection.
    /// </summary>
    public class HttpRequestData
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body;
        public bool Secure;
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

        /// <summary>
        /// The certificate shown inside a CONNECT tunnel: self-signed, made for these stand-ins
        /// alone, with its key.
        /// </summary>
        public static readonly X509Certificate2 Certificate = new X509Certificate2(Convert.FromBase64String(
            "MIIJYQIBAzCCCScGCSqGSIb3DQEHAaCCCRgEggkUMIIJEDCCA8cGCSqGSIb3DQEHBqCCA7gwggO0AgEAMIIDrQYJKoZIhvcNAQcB" +
            "MBwGCiqGSIb3DQEMAQMwDgQIeDRb087KhdsCAggAgIIDgNw69Hc7WdVWvIcjkMxrHhGnXWO5M84igrkOJKgWt6lUnVTTHx+YOLhM" +
            "0NeAWhUltek38bBjGcuICOcFFzf3OXS5YLC1tEY/kEGNplffhSnaMyKVX8O/JrVBYLcOzktWvtDyJeThNxg8BQWUPhwmzURrN9n3" +
            "GZe39MiNG31JdmWWc6zGsPw8KYUXBwGc6MzhjZwibmLeNQxq9xRch01L0UHsJDqBSZEzR73KtCK7OBa2sROUO2/Rw56UJqE/uQg5" +
            "gUFCEK+2uwwv2V9ZRsvS2qIHqBqJtepm59nGcu9JDMSfEr1ifOrRCYdrtWfZr6WDDUmUOHnS1jceJDWTYNlcwRzOLFkz04n59abZ" +
            "WZrf3ZD51vpsnV1Y1MbFLgZVZ1I6nNA2LxGEs7YtG3zMWu1RZiMTBWp+V+0PabcS6MV6pMWQyRLIqoCTYoQCSNfrB7fonDSfDGOO" +
            "lnAPbgjWLyQV+Ug6/3/i331fXSSx9BSCjJNB+URhaJ/oaFqOlpjKjBwNeP2e1fWnwPGqpRtMMqJc2WWiv1KG0th1FYQCRDDmPvUA" +
            "4jKtrLnZofnpW/qy3G9M3rFdZiq8tkivyRH0ZZAWvwwG3TQSR4tfFcLGiNK3u2YmT9GZh8osN0cHz7LeUYMBssJ50L82xMzVCvCm" +
            "84YtCM1UE+rI4m6Q268hpuXEcoHrVDY9SNAYC5EVS+OWBdUFor5puTBHQsGRbOyC1+MNM/T27Y5pzQ/KrDmkk0znjdwZRVoYWwHK" +
            "RcJjk87nSVm6Fg9zpULmvpuAolSYlboryNnNUCba8eEhsu+K/WlMOqWLzf7Kxu/ppjhk11cBc06QWwX8vnY92ILL1iGejorYJ28a" +
            "Ck4/dw3EB1lFT++TUSM37nVC5gZpq1364/oZKWkgcWg6vsNjK2vbv+VrthBVgj71FHhh4vZZYoatrmO/FHOv3X25MCOGAResw8cY" +
            "ZDKWTplV+Xp8kOIZDmxSCQlT1o5HXfhCd8svJ9FMAeuGT4fFnClw9cHb3UopH6MDQ8zlr7SzP3mVz+TYCK6JJoVqBaW8htRhWEJG" +
            "a6jxQYYIG4n6DYv6mjfk93M3PlLZZwIIm9wGmjgyRvarK+WOtocpjUeveSx5w4FQvaP4EL7CafencSfpG3MH5XpUiuNLCQx6S3In" +
            "4LTEW2PEeUfXFO175bvnvTm5taReFhe45TW9svdiMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKg" +
            "ggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECAD1unQFktfZAgIIAASCBMhFxqdOSmYYktYshY+aSh+eVoALueRPcoe3OS3H1m4nL2kz" +
            "v3Ur6cmXreGkvDAhEVRRmjAW6NTtXjcdIw2quW0JDpMshAFrZr3or7lngAZjmchG6Z/CsWN/NxHJb0DcPupV7YsfTxNeVwZCNEHY" +
            "3G9y6mCeDvSta3y/E9nKVumhGE9nlKgzSObpxkM39v+NKY7D7ac+BVxek5vOMM7lsfsHqMxaNOy3PWVNHfsgHCgu675AtcskJoIz" +
            "fLzVfPjhndUrgmb2K0WS2xN8IIbKlkYFT3sZsQjB4oynYECYEJBGPadVKlms9Ea0TTzYjTUO2NCPky524+nL7BOEbvrq26gk0HvX" +
            "pg5aWnAhlXNXFmnYyuWVxCI9NKJdUlItvhDCuDYCKVgb5dADV4gJK1WK3CKuOGzxMGJzJVcdwDWKWZStofqUZKM9QzkLF6uxK7Ea" +
            "tscJzKg4wdn+Gy1GYEMap/nPg0frfxgMIp+cwFl6296g2qKXZ4Wz0FsW+Xr49Xro5WCHbfgEMtrOtEdGwJtlEt7JPz1ONs1N/MaK" +
            "Holu0n78pBcw2cXfRS94ZlOMVzQN1dE4Vrr1X69mH0ixr1Ci05Kmu1kmghbSqhKMEuJaq+DxMi5ErTMfBykGLtjEiWUZxUrNtAXa" +
            "pvdUb+b/r84EKmVmDrWyYj/195F8Jx6ooJxiMdZLbG2NfQKxotgNcV4EaB8HdrCtid7H9irYzZ1nrB3k1m+Rn/wa9wYzeFj6SSDL" +
            "6tYn7zImsw4ihgVzgTdb5ZS/Mbnq63E9eBkJ9k6icX1hKulRi/ajB6V9QwYCWO9xWagSBh53UhdjTfo+xlIOAQTJt+KRWl7s7HYw" +
            "0mcgwWVXiBzmTZD+QWuQiJV/AvUhGlWJHoUFSWhGYsS1Y6dVEJptDfOUnFc5rKrvm9tKyMSvMWr7DKKPy+TMZr4RvqX5+Ci6wIcm" +
            "aLTrI+Vgb/ff4QBjjSz+V/hX31Ia7xfzB6teg78ZBZdrnVNr1dOlsVyGOTl22MQ1HxGjazFo4bVWF0n9wMXBSSpn9SrB4u+casWC" +
            "M19SS6aMZ9OwdydImKWBmJFojpQQRliktHCHdIGKVff/RqrsM+BtNDFGMuFI3ZtzmhP2zUtVDbz5I/bNGfjtsSkOLuNrGdj5ILdD" +
            "wLWS/3AVnole7ASZKpGVPqffqTmT6w8zcNEmq/3erxBNTXlo1HUH7+mERz5FeSQlzeJecPJ4RyTwVyzoFFBwfNrXVD5AHVb7+8uH" +
            "XwHy9boRfsIEu6w1gtVoQqlrvngctWbJzEaUqKKHRiKmbwIBqPi5DYpBWK7cMYwpqVQ99KgzOku22PX0hSeP/7sGyGoyO1GQRc1I" +
            "cUkJ8+jfButBop7q1zZUvuUNkzaRAma+sWN+DtT33zxfXVsRW68Do4Q6ntTXUNG6V4KiahbLzZWmZ+jNCMgNDBth7IINZtOeZtk9" +
            "1XEWmE7Vh/Wz7t/dPFXfZ4MF/qoNSbS+LTagEV0ZiNTuI6aO+GgMirgeXjJkJjSsPtMPkZepXp/06clHfJvAJTIcXDsbPURD+S4R" +
            "ZGIfA8rzWyj+ckiz/GT5VBf07lZ/0LnHC4WRfgISCGCt7kJwwRp24cnPQoNssOSGN2jo52Fp4x5FaEzUjyci+FAxJTAjBgkqhkiG" +
            "9w0BCRUxFgQUGzW/yX1niVEsPSlpyJJzWM5lpSwwMTAhMAkGBSsOAwIaBQAEFGuKUYKKpuGx2sveYSNo1oi2ELiGBAj17amNST2O" +
            "XQICCAA="),
            string.Empty);

        /// <summary>
        /// The host's part: a check for ServicePointManager.ServerCertificateValidationCallback
        /// that takes what the system trusts and, beside it, the stand-ins' own certificate.
        /// </summary>
        public static bool TrustStandIns(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None || certificate.GetCertHashString() == Certificate.GetCertHashString();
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
                        Answer(client.GetStream(), false);
                    }
                    catch (IOException)
                    {
                    }
                    catch (System.Security.Authentication.AuthenticationException)
                    {
                    }
                }
            }
        }

        void Answer(Stream stream, bool secure)
        {
            var request = new HttpRequestData { Secure = secure };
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
            if (request.Method == "CONNECT")
            {
                var established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                stream.Write(established, 0, established.Length);
                using (var tunnel = new SslStream(stream))
                {
                    tunnel.AuthenticateAsServer(Certificate);
                    Answer(tunnel, true);
                }
                return;
            }
            string length;
            var body = new byte[request.Headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            for (int read = 0; read < body.Length;)
                read += stream.Read(body, read, body.Length - read);
            request.Body = Encoding.UTF8.GetString(body);

            KeyValuePair<int, string> answer;
            // Subclasses take the same lock in their own getters and MarkPaid, so a test's reads
            // never overlap a request being handled.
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
