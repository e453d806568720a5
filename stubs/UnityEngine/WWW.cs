// Stand-in for the Unity engine (UnityEngine.WWW and WWWForm): real HTTP through HttpClient, run
// on the thread pool; the reply is published whole at once, so isDone turns true when it is in
// (coroutines yielding a WWW see it on a frame step; a busy-wait on isDone ends too, as in Unity).
// file:// URLs are read from disk the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        static HttpClient s_Client = NewClient();
        internal static int s_InFlight;
        static int s_Generation;

        static HttpClient NewClient()
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = true, UseCookies = false };
            return new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(100) };
        }

        internal static void ResetAll()
        {
            Interlocked.Increment(ref s_Generation);
            Interlocked.Exchange(ref s_InFlight, 0);
        }

        sealed class Result
        {
            public byte[] Bytes;
            public string Error;
            public Dictionary<string, string> Headers;
        }

        readonly string m_Url;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        Result m_Result;            // published once, by the transfer thread, when the reply is in
        bool m_Disposed;
        float m_UploadProgress;
        string m_Text;
        Texture2D m_Texture;

        public WWW(string url) : this(url, null, (Dictionary<string, string>)null, false) { }

        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers, true) { }

        public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null, postData != null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, postData != null) { }

        WWW(string url, byte[] postData, Dictionary<string, string> headers, bool post)
        {
            m_Url = url;
            int generation = s_Generation;
            Interlocked.Increment(ref s_InFlight);
            // copies: the caller may change its dictionary after this call
            Dictionary<string, string> h = headers != null ? new Dictionary<string, string>(headers) : null;
            Task.Run(() => Transfer(url, postData, h, post, generation));
        }

        async Task Transfer(string url, byte[] postData, Dictionary<string, string> headers, bool post, int generation)
        {
            byte[] bytes = new byte[0];
            string error = null;
            var responseHeaders = new Dictionary<string, string>();
            try
            {
                if (url == null) throw new ArgumentNullException("url");
                Uri uri;
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || (url.StartsWith("/") && !url.StartsWith("//")))
                {
                    string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
                    path = Uri.UnescapeDataString(path);
                    if (File.Exists(path)) bytes = await File.ReadAllBytesAsync(path, m_Cancel.Token).ConfigureAwait(false);
                    else error = "Couldn't open file " + path;
                }
                else if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    error = "<url> malformed";
                }
                else if (uri.Scheme != "http" && uri.Scheme != "https")
                {
                    error = "Unsupported URL";
                }
                else
                {
                    using var request = new HttpRequestMessage(post ? HttpMethod.Post : HttpMethod.Get, uri);
                    string contentType = null;
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = h.Value; continue; }
                            if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (post)
                    {
                        var content = new ByteArrayContent(postData ?? new byte[0]);
                        content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                        request.Content = content;
                    }
                    using HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token).ConfigureAwait(false);
                    m_UploadProgress = 1f;
                    bytes = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token).ConfigureAwait(false);
                    responseHeaders["STATUS"] = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                        responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                        responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    int code = (int)response.StatusCode;
                    if (code < 200 || code >= 300)
                        error = code + " " + response.ReasonPhrase;
                }
            }
            catch (OperationCanceledException) when (m_Cancel.IsCancellationRequested)
            {
                error = "aborted";
            }
            catch (TaskCanceledException)
            {
                error = "Request timeout";
            }
            catch (HttpRequestException e)
            {
                error = e.InnerException?.Message ?? e.Message;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            // publish the whole reply at once; isDone reads it (a busy-wait on isDone works, as in Unity)
            Volatile.Write(ref m_Result, new Result { Bytes = bytes, Error = error, Headers = responseHeaders });
            if (generation == s_Generation) Interlocked.Decrement(ref s_InFlight);
        }

        Result Done => Volatile.Read(ref m_Result);

        public bool isDone => Done != null;
        public float progress => Done != null ? 1f : 0f;
        public float uploadProgress => Done != null ? 1f : m_UploadProgress;
        public string error => Done?.Error;
        public Dictionary<string, string> responseHeaders => Done != null ? Done.Headers : new Dictionary<string, string>();

        public string text
        {
            get
            {
                Result r = Done;
                if (r == null) throw new UnityException("WWW is not ready downloading yet");
                if (m_Text == null) m_Text = Decode(r.Bytes, r.Headers);
                return m_Text;
            }
        }

        static string Decode(byte[] bytes, Dictionary<string, string> headers)
        {
            Encoding enc = Encoding.UTF8;
            if (headers != null && headers.TryGetValue("CONTENT-TYPE", out string ct))
            {
                int i = ct.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (i >= 0)
                {
                    string cs = ct.Substring(i + 8).Trim().Trim('"', ';');
                    try { enc = Encoding.GetEncoding(cs); } catch (Exception) { enc = Encoding.UTF8; }
                }
            }
            string s = enc.GetString(bytes);
            if (s.Length > 0 && s[0] == '\uFEFF') s = s.Substring(1);
            return s;
        }

        public Texture2D texture
        {
            get
            {
                Result r = Done;
                if (r == null) throw new UnityException("WWW is not ready downloading yet");
                if (m_Texture == null)
                {
                    m_Texture = Texture2D.FromImageBytes(r.Bytes);
                    m_Texture.name = "";
                }
                return m_Texture;
            }
        }

        public Texture2D textureNonReadable => texture;

        /// <summary>Asset bundles cannot be built here: null, as Unity gives for data that is not a bundle.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (isDone) Debug.LogError("The AssetBundle '" + m_Url + "' can't be loaded because it was not built with the right version or build target.");
                return null;
            }
        }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) => new WWW(url);

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            if (!isDone)
            {
                try { m_Cancel.Cancel(); } catch (ObjectDisposedException) { }
            }
        }

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.Length == 0) return "";
            return System.Web.HttpUtility.UrlEncode(s, e ?? Encoding.UTF8);
        }

        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0) return s;
            return System.Web.HttpUtility.UrlDecode(s, e ?? Encoding.UTF8);
        }
    }

    public sealed class WWWForm
    {
        readonly List<string> m_Names = new List<string>();
        readonly List<byte[]> m_Values = new List<byte[]>();
        readonly List<string> m_FileNames = new List<string>();
        readonly List<string> m_Types = new List<string>();
        readonly byte[] m_Boundary;
        bool m_Multipart;

        public WWWForm()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var rnd = new System.Random();
            m_Boundary = new byte[40];
            for (int i = 0; i < m_Boundary.Length; i++) m_Boundary[i] = (byte)chars[rnd.Next(chars.Length)];
        }

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);

        public void AddField(string fieldName, string value, Encoding e)
        {
            m_Names.Add(fieldName);
            m_FileNames.Add(null);
            m_Values.Add((e ?? Encoding.UTF8).GetBytes(value ?? ""));
            m_Types.Add("text/plain; charset=\"" + (e ?? Encoding.UTF8).WebName + "\"");
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var h = new Dictionary<string, string>();
                if (m_Multipart) h["Content-Type"] = "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(m_Boundary) + "\"";
                else h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                using var ms = new MemoryStream();
                if (m_Multipart)
                {
                    byte[] dDash = Encoding.ASCII.GetBytes("--");
                    byte[] crlf = Encoding.ASCII.GetBytes("\r\n");
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        ms.Write(crlf); ms.Write(dDash); ms.Write(m_Boundary); ms.Write(crlf);
                        WriteAscii(ms, "Content-Type: " + m_Types[i]); ms.Write(crlf);
                        WriteAscii(ms, "Content-disposition: form-data; name=\"" + m_Names[i] + "\"");
                        if (m_FileNames[i] != null) WriteAscii(ms, "; filename=\"" + m_FileNames[i] + "\"");
                        ms.Write(crlf); ms.Write(crlf);
                        ms.Write(m_Values[i]);
                    }
                    ms.Write(crlf); ms.Write(dDash); ms.Write(m_Boundary); ms.Write(dDash); ms.Write(crlf);
                }
                else
                {
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        if (i > 0) ms.WriteByte((byte)'&');
                        WriteAscii(ms, System.Web.HttpUtility.UrlEncode(m_Names[i], Encoding.UTF8));
                        ms.WriteByte((byte)'=');
                        ms.Write(System.Web.HttpUtility.UrlEncodeToBytes(m_Values[i]));
                    }
                }
                return ms.ToArray();
            }
        }

        static void WriteAscii(Stream s, string text) => s.Write(Encoding.UTF8.GetBytes(text));
    }
}
