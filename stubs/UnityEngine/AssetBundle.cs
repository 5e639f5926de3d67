// Stand-in for UnityEngine's AssetBundle, AssetBundleRequest and AssetBundleCreateRequest (Unity itself can't be had here).
// Bundles have no files here: the player registers each by name with a builder of its assets
// (AssetBundle.Register("ui", () => new Dictionary<string, Object> { ... })); a load resolves the file name of the
// path (or URL) against those names and builds the content anew. A bundle already loaded can't be loaded again
// until it is unloaded, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, Func<Dictionary<string, Object>>> Builders = new Dictionary<string, Func<Dictionary<string, Object>>>();
        static readonly Dictionary<string, AssetBundle> Loaded = new Dictionary<string, AssetBundle>();
        static AssetBundle() { Engine.Reset += Loaded.Clear; }

        Dictionary<string, Object> _assets;

        AssetBundle() { }

        public static void Register(string bundleName, Func<Dictionary<string, Object>> build) => Builders[bundleName] = build;

        internal static AssetBundle Open(string pathOrUrl)
        {
            var name = Path.GetFileName(pathOrUrl.Split('?')[0]);
            if (!Builders.TryGetValue(name, out var build))
            {
                Debug.LogError("Unable to open archive file: " + pathOrUrl);
                return null;
            }
            if (Loaded.ContainsKey(name))
            {
                Debug.LogError("The AssetBundle '" + pathOrUrl + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { name = name, _assets = new Dictionary<string, Object>(build(), StringComparer.OrdinalIgnoreCase) };
            return Loaded[name] = bundle;
        }

        public static AssetBundle LoadFromFile(string path) => Open(path);

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var req = new AssetBundleCreateRequest { assetBundle = Open(path) };
            req.Complete();
            return req;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            if (_assets.TryGetValue(name, out var asset) && type.IsInstanceOfType(asset)) return asset;
            return null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var asset = LoadAsset(name, typeof(T));
            var req = new AssetBundleRequest { asset = asset };
            req.Complete();
            return req;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            Loaded.Remove(name);
            if (unloadAllLoadedObjects)
                foreach (var asset in _assets.Values) if (asset != null) DestroyImmediate(asset);
            _assets.Clear();
            DestroyImmediate(this);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
