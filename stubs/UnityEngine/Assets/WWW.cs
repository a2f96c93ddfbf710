// Stand-in for UnityEngine.WWW, ThreadPriority and Caching (Unity 4 API; the engine is not available here).
// WWW reads a plain file path or a file:// URL from disk (done at once) and does real HTTP for http(s)
// URLs with HttpClient in the background (GET, or POST when postData is given, with the given headers);
// isDone turns true on whichever frame polls it after the answer came. assetBundle parses the bytes as a
// plain-format bundle (see PlainAsset.cs). LoadFromCacheOrDownload keeps the first successful download
// of (url, version) under persistentDataPath/UnityCache; files on disk are read directly, not cached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, Normal = 2, High = 4 }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient s_http = new HttpClient();

        private readonly string m_url;
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private volatile bool m_done;
        private byte[] m_bytes;
        private string m_error;
        private Dictionary<string, string> m_headers = new Dictionary<string, string>();
        private AssetBundle m_assetBundle;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null, null) { }

        /// <summary>cacheFile: where a successful download is kept; localFile: read that instead (a cache hit).</summary>
        private WWW(string url, byte[] postData, Dictionary<string, string> headers, string cacheFile, string localFile)
        {
            if (url == null) { throw new ArgumentNullException("url"); }
            m_url = url;
            threadPriority = ThreadPriority.Normal;
            if (localFile == null && IsHttp(url)) { Task.Run(() => Download(postData, headers, cacheFile)); }
            else { ReadFile(localFile ?? LocalPath(url)); }
        }

        public bool isDone { get { return m_done; } }
        /// <summary>
        /// Reports only 0 until the whole answer is in and then jumps to 1, unlike Unity's WWW,
        /// whose progress rises between 0 and 1 as the data arrives.
        /// </summary>
        public float progress { get { return m_done ? 1f : 0f; } }
        /// <summary>
        /// The value is stored but nothing here ever reads it, so setting it has no effect, whereas
        /// in Unity it sets the priority of the asset bundle decompression thread.
        /// </summary>
        public ThreadPriority threadPriority { get; set; }
        public override bool keepWaiting { get { return !m_done; } }

        /// <summary>Null on success; else Unity's message ("404 Not Found", "Couldn't open file ...").</summary>
        public string error { get { return m_done ? m_error : null; } }

        public byte[] bytes { get { return m_done && m_bytes != null ? m_bytes : new byte[0]; } }

        /// <summary>Header names upper-cased, as Unity 4 gives them; "STATUS" holds the status line.</summary>
        public Dictionary<string, string> responseHeaders { get { return m_done ? m_headers : new Dictionary<string, string>(); } }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_assetBundle == null && m_done && m_error == null && m_bytes != null) { m_assetBundle = AssetBundle.FromBytes(m_bytes, m_url); }
                return m_assetBundle;
            }
        }

        public void Dispose()
        {
            m_cancel.Cancel();
            m_bytes = null;
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            if (!IsHttp(url)) { return new WWW(url); }
            string cached = Caching.FileFor(url, version);
            return new WWW(url, null, null, cached, File.Exists(cached) ? cached : null);
        }

        /// <summary>Unity's escaping: spaces as '+', other reserved or non-ASCII bytes (UTF-8) as lower-case %xx.</summary>
        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }

        public static string EscapeURL(string s, Encoding e)
        {
            if (string.IsNullOrEmpty(s)) { return s; }
            const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
            StringBuilder sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                if (b == ' ') { sb.Append('+'); }
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) { sb.Append('%').Append(b.ToString("x2")); }
                else { sb.Append((char)b); }
            }
            return sb.ToString();
        }

        private static bool IsHttp(string url)
        {
            return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        private static string LocalPath(string url)
        {
            if (!url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) { return url; }
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.LocalPath : url.Substring(5).TrimStart('/').Insert(0, "/");
        }

        private void ReadFile(string path)
        {
            try { m_bytes = File.ReadAllBytes(path); }
            catch (Exception) { m_error = "Couldn't open file " + path; }
            m_done = true;
        }

        private async Task Download(byte[] postData, Dictionary<string, string> headers, string cacheFile)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, m_url))
                {
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    }
                    foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>())
                    {
                        if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null) { continue; }
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (HttpResponseMessage response = await s_http.SendAsync(request, m_cancel.Token))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
                        Dictionary<string, string> found = new Dictionary<string, string>();
                        found["STATUS"] = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
                        foreach (var h in response.Headers.Concat(response.Content.Headers))
                        {
                            found[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        }
                        m_headers = found;
                        m_bytes = body;
                        if ((int)response.StatusCode >= 400) { m_error = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase); }
                        else if (cacheFile != null)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                            File.WriteAllBytes(cacheFile, body);
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (m_cancel.IsCancellationRequested) { m_error = "Aborted"; }
            catch (Exception e) { m_error = (e.InnerException ?? e).Message; }
            m_done = true;
        }
    }

    public static class Caching
    {
        /// <summary>True once LoadFromCacheOrDownload has downloaded (url, version).</summary>
        public static bool IsVersionCached(string url, int version) { return File.Exists(FileFor(url, version)); }

        private static string Folder() { return Path.Combine(Application.persistentDataPath, "UnityCache"); }

        internal static string FileFor(string url, int version)
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(url));
            return Path.Combine(Folder(), string.Concat(hash.Select(b => b.ToString("x2"))) + "_" + version);
        }
    }
}
