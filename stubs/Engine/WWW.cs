// Stand-in for the Unity engine: WWW and WWWForm over real HTTP (HttpClient), redirected to GAME_SERVER when set;
// LoadFromCacheOrDownload keeps bundles in Caching's folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        internal static int inFlight;
        volatile bool done;
        byte[] data = new byte[0];
        string err;
        Texture2D tex;
        AssetBundle bundle;

        public WWW(string url) : this(url, (WWWForm)null) { }

        // GET without a form, POST application/x-www-form-urlencoded with one; the request runs in the background.
        public WWW(string url, WWWForm form) : this(url, form, null) { }

        // cacheFile: where a bundle fetched by LoadFromCacheOrDownload is kept once it has come.
        WWW(string url, WWWForm form, string cacheFile)
        {
            this.url = url;
            Interlocked.Increment(ref inFlight);
            var target = Redirect(url);
            var fields = form?.fields.ToArray();
            Task.Run(async () =>
            {
                try
                {
                    using var req = new HttpRequestMessage(fields == null ? HttpMethod.Get : HttpMethod.Post, target);
                    if (fields != null) req.Content = new FormUrlEncodedContent(fields);
                    using var res = await http.SendAsync(req);
                    data = await res.Content.ReadAsByteArrayAsync();
                    if ((int)res.StatusCode >= 400) err = $"{(int)res.StatusCode} {res.ReasonPhrase}";
                    else if (cacheFile != null) { Directory.CreateDirectory(Caching.Folder); File.WriteAllBytes(cacheFile, data); }
                }
                catch (Exception e) { err = string.IsNullOrEmpty(e.Message) ? e.GetType().Name : e.Message; }
                finally { done = true; Interlocked.Decrement(ref inFlight); }
            });
        }

        // GAME_SERVER replaces scheme://host[:port], keeping path and query.
        static string Redirect(string url)
        {
            var server = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrEmpty(server) || url == null) return url;
            var m = Regex.Match(url, @"^https?://[^/?#]*", RegexOptions.IgnoreCase);
            return m.Success ? server.TrimEnd('/') + url.Substring(m.Length) : url;
        }

        // A bundle kept in the cache for this url and version is read from there, with no request; else it is fetched.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            var file = Path.Combine(Caching.Folder, Uri.EscapeDataString(url) + "@" + version);
            if (!File.Exists(file)) return new WWW(url, null, file);
            return new WWW(url, File.ReadAllBytes(file));
        }

        WWW(string url, byte[] cached) { this.url = url; data = cached; done = true; }

        public string url { get; }
        public bool isDone => done;
        public float progress => done ? 1f : 0f;
        public string error => done ? err : null;
        public byte[] bytes => done ? data : new byte[0];
        public string text => done ? Encoding.UTF8.GetString(data).TrimStart('\uFEFF') : "";
        public Texture2D texture => done ? tex ??= new Texture2D(data) : new Texture2D();

        public AssetBundle assetBundle
        {
            get
            {
                if (!done || err != null) return null;
                var path = url.Split('?', '#')[0];
                return bundle ??= new AssetBundle { name = path.Substring(path.LastIndexOf('/') + 1) };
            }
        }

        public void Dispose() { }
    }
}
