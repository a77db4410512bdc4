// Stand-in for the remote log service's input: receives the forms that LogglyLogs posts to
// /inputs/<token>/tag/Unity3D and keeps their fields.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public class LogInputServer : LocalHttpServer
    {
        readonly List<Dictionary<string, string>> received = new List<Dictionary<string, string>>();

        /// <summary>The forms received so far, each as its fields.</summary>
        public List<Dictionary<string, string>> Received
        {
            get
            {
                lock (this)
                    return received.ToList();
            }
        }

        /// <summary>The token named in the last request's path.</summary>
        public string LastToken { get; private set; }

        /// <summary>Whether the last request came inside a TLS tunnel.</summary>
        public bool LastSecure { get; private set; }

        protected override KeyValuePair<int, string> Handle(HttpRequestData request)
        {
            var parts = request.Path.Trim('/').Split('/');
            if (request.Method != "POST" || parts.Length != 4 || parts[0] != "inputs" || parts[2] != "tag")
                return new KeyValuePair<int, string>(404, "not found");
            LastToken = parts[1];
            LastSecure = request.Secure;
            var fields = new Dictionary<string, string>();
            foreach (var pair in request.Body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                fields[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : string.Empty;
            }
            received.Add(fields);
            return new KeyValuePair<int, string>(200, "{\"response\":\"ok\"}");
        }
    }
}
