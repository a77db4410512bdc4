// Stand-in for the Unity engine's web requests (UnityWebRequest, WWW, WWWForm): real HTTP through
// the framework's own web client, so the standard proxy variables apply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class UploadHandlerRaw
    {
        internal readonly byte[] data;

        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }

        public string contentType { get; set; }
    }

    public class DownloadHandlerBuffer
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;

        public override bool isDone
        {
            get { return task.IsCompleted; }
        }
    }

    public class UnityWebRequest
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandlerRaw uploadHandler { get; set; }
        public DownloadHandlerBuffer downloadHandler { get; set; }
        public bool isNetworkError { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        /// <summary>
        /// Every call starts the request again on a new thread, whereas Unity refuses to send a
        /// request that has already been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation Send()
        {
            // Each request has its own thread, as in the engine, so a slow one holds up no other.
            return new UnityWebRequestAsyncOperation { task = Task.Factory.StartNew(Perform, TaskCreationOptions.LongRunning) };
        }

        /// <summary>Drops the request's buffers, as the engine frees its native ones.</summary>
        public void Dispose()
        {
            uploadHandler = null;
            downloadHandler = null;
        }

        void Perform()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                // This gives a fixed ten-second limit, while Unity's UnityWebRequest waits with no
                // limit unless its timeout property is set.
                request.Timeout = 10000;
                foreach (var header in headers)
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        request.ContentType = header.Value;
                    else
                        request.Headers[header.Key] = header.Value;
                }
                if (uploadHandler != null)
                {
                    using (var body = request.GetRequestStream())
                        body.Write(uploadHandler.data, 0, uploadHandler.data.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                using (response)
                using (var stream = response.GetResponseStream())
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    if (downloadHandler != null)
                        downloadHandler.data = buffer.ToArray();
                }
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        /// <summary>The form's fields, url-encoded as a browser posts them.</summary>
        public byte[] data
        {
            get
            {
                var parts = new List<string>();
                foreach (var field in fields)
                    parts.Add(Uri.EscapeDataString(field.Key) + "=" + Uri.EscapeDataString(field.Value ?? ""));
                return Encoding.UTF8.GetBytes(string.Join("&", parts));
            }
        }
    }

    public class WWW : CustomYieldInstruction
    {
        readonly UnityWebRequest request;
        readonly UnityWebRequestAsyncOperation operation;

        public WWW(string url, WWWForm form)
        {
            request = new UnityWebRequest(url, "POST")
            {
                uploadHandler = new UploadHandlerRaw(form.data),
                downloadHandler = new DownloadHandlerBuffer()
            };
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            operation = request.Send();
        }

        public override bool keepWaiting
        {
            get { return !operation.isDone; }
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
