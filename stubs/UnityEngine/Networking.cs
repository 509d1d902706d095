// Stand-in for Unity's networking (not the engine): each request is a real HTTP request made with
// .NET when SendWebRequest runs. Requests for the game's own hosts (*.example) go to GAME_SERVER,
// the server stand-in on this machine; file:// URLs are read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
        internal byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly string url, method;
        readonly byte[] body;

        internal UnityWebRequest(string url, string method, byte[] body)
        {
            this.url = url;
            this.method = method;
            this.body = body;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", null);
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, "POST", formData.data);

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public float downloadProgress => isDone ? 1 : 0;

        /// <summary>
        /// Unity sends the request asynchronously, and the returned operation finishes on a later
        /// frame. This stub does the whole transfer inside this call, so result, error and isDone
        /// are already final when it returns, and the operation reports isDone true at once.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var u = url.Contains("://") ? url : "http://" + url;
            try
            {
                var file = u.StartsWith("file://") ? "/" + u.Substring(7).TrimStart('/') : null;
                downloadHandler.Receive(file ?? u, file != null ? File.ReadAllBytes(file) : Http(u));
                result = Result.Success;
            }
            catch (WebException e) when (e.Response is HttpWebResponse r)
            {
                result = Result.ProtocolError;
                error = "HTTP/1.1 " + (int)r.StatusCode + " " + r.StatusDescription;
            }
            catch (Exception e) when (e is WebException || e is IOException || e is UnauthorizedAccessException)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation { webRequest = this, isDone = true };
        }

        byte[] Http(string u)
        {
            var uri = new Uri(u);
            var server = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (!string.IsNullOrEmpty(server) && uri.Host.EndsWith(".example")) uri = new Uri(server.TrimEnd('/') + uri.PathAndQuery);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Proxy = null;
            if (body != null)
            {
                request.ContentType = "application/x-www-form-urlencoded";
                using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            using (var response = request.GetResponse())
            using (var m = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(m);
                return m.ToArray();
            }
        }

        public void Dispose() { }
    }

    public class DownloadHandler
    {
        protected byte[] data = new byte[0];
        public string text => Encoding.UTF8.GetString(data);
        internal virtual void Receive(string source, byte[] bytes) => data = bytes;
    }

    /// <summary>Writes the body to its file.</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public DownloadHandlerFile(string path) => this.path = path;
        internal override void Receive(string source, byte[] bytes) => File.WriteAllBytes(path, bytes);
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip clip;
        internal override void Receive(string source, byte[] bytes) => clip = AudioClip.FromWav(Path.GetFileName(source), bytes);
        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).clip;
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// The audioType argument is ignored here, and DownloadHandlerAudioClip always decodes the
        /// bytes as WAV. Unity decodes according to the given audio type.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET", null) { downloadHandler = new DownloadHandlerAudioClip() };
    }
}
