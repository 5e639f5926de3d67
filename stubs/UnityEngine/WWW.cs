// Stand-in for UnityEngine's WWW (Unity itself can't be had here). It does real requests, but never leaves this machine:
//  - file:// reads the file from disk;
//  - http(s):// first looks the host up in the host map (env DORMENO_HOSTS = "host1=/some/folder;host2=http://127.0.0.1:8080",
//    or WWW.Hosts set by tests): a folder serves the URL path as a file (query ignored), a loopback server gets the
//    request with the same path and query; an unmapped loopback host is asked directly; any other host, or any
//    http(s) request while Application.internetReachability is NotReachable, fails with "Cannot resolve destination host".
// Loopback requests run on a background thread; isDone turns true when the answer is in.
// assetBundle resolves the URL's file name against the bundles registered with AssetBundle.Register.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        public static Dictionary<string, string> Hosts;
        static WWW() { Defaults(); Engine.Reset += Defaults; }
        static void Defaults()
        {
            Hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (Environment.GetEnvironmentVariable("DORMENO_HOSTS") ?? "").Split(';'))
            {
                var i = pair.IndexOf('=');
                if (i > 0) Hosts[pair.Substring(0, i).Trim()] = pair.Substring(i + 1).Trim();
            }
        }

        volatile bool _done;
        byte[] _bytes = new byte[0];
        string _error;
        AssetBundle _bundle;
        bool _bundleOpened;

        public string url { get; }

        public WWW(string url)
        {
            this.url = url;
            try { Start(); }
            catch (Exception e) { Finish(null, e.Message); }
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public bool isDone => _done;
        public float progress => _done ? 1f : 0f;
        public override bool keepWaiting => !_done;
        public string error => _done ? _error : null;
        public byte[] bytes => _done ? _bytes : new byte[0];
        public string text => _done ? new StreamReader(new MemoryStream(_bytes), Encoding.UTF8, true).ReadToEnd() : "";

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                if (_done) tex.LoadImage(_bytes);
                return tex;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (_done && _error == null && !_bundleOpened) { _bundleOpened = true; _bundle = AssetBundle.Open(new Uri(url).AbsolutePath); }
                return _bundle;
            }
        }

        void Finish(byte[] data, string error)
        {
            _bytes = data ?? new byte[0];
            _error = error;
            _done = true;
        }

        void Start()
        {
            var uri = new Uri(url);
            if (uri.Scheme == "file") { ReadFile(uri.LocalPath); return; }
            if (Application.internetReachability == NetworkReachability.NotReachable) { Finish(null, "Cannot resolve destination host"); return; }
            if (Hosts.TryGetValue(uri.Host, out var target))
            {
                if (!target.StartsWith("http://") && !target.StartsWith("https://"))
                {
                    ReadFile(Path.Combine(target, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')));
                    return;
                }
                uri = new Uri(new Uri(target), uri.PathAndQuery);
            }
            if (!uri.IsLoopback) { Finish(null, "Cannot resolve destination host"); return; }
            new Thread(() => Request(uri)) { IsBackground = true }.Start();
        }

        void ReadFile(string path)
        {
            if (File.Exists(path)) Finish(File.ReadAllBytes(path), null);
            else Finish(null, url.StartsWith("file:") ? "Couldn't open file " + path : "404 Not Found");
        }

        void Request(Uri uri)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(uri);
                req.Proxy = null;
                HttpWebResponse resp;
                string error = null;
                try { resp = (HttpWebResponse)req.GetResponse(); }
                catch (WebException e) when (e.Response != null)
                {
                    resp = (HttpWebResponse)e.Response;
                    error = (int)resp.StatusCode + " " + resp.StatusDescription;
                }
                using (resp)
                {
                    var ms = new MemoryStream();
                    using (var s = resp.GetResponseStream())
                    {
                        var buf = new byte[8192];
                        for (int n; (n = s.Read(buf, 0, buf.Length)) > 0;) ms.Write(buf, 0, n);
                    }
                    Finish(ms.ToArray(), error);
                }
            }
            catch (Exception e) { Finish(null, e is WebException ? "Cannot connect to destination host" : e.Message); }
        }
    }
}

// src/ imports UnityEngine.Networking (CustomContentWindow) but calls nothing in it; a namespace needs a type to exist.
namespace UnityEngine.Networking { static class NamespaceMarker { } }
