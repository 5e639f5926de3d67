// Stand-in for UnityEngine's Application, SystemInfo, QualitySettings and their enums (Unity itself can't be had here).
// Settings come from the environment (DORMENO_PERSISTENT, DORMENO_OFFLINE, DORMENO_LANGUAGE) and may be set by tests
// or the player; Engine.Reset puts them back to those defaults.
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    /// <summary>
    /// Only a few of Unity's languages are listed, so any other DORMENO_LANGUAGE value gives
    /// Unknown.
    /// </summary>
    public enum SystemLanguage { Chinese, English, Japanese, Portuguese, Russian, ChineseSimplified, Unknown }

    public static class Application
    {
        static Application() { Defaults(); Engine.Reset += Defaults; }

        static string _persistent;
        public static NetworkReachability internetReachability { get; set; }
        public static SystemLanguage systemLanguage { get; set; }
        public static string productName { get; set; }
        public static string bundleIdentifier { get; set; }
        public static readonly List<string> OpenedURLs = new List<string>();

        static void Defaults()
        {
            var p = Environment.GetEnvironmentVariable("DORMENO_PERSISTENT");
            _persistent = Path.GetFullPath(string.IsNullOrEmpty(p) ? "persistent" : p);
            var off = Environment.GetEnvironmentVariable("DORMENO_OFFLINE");
            internetReachability = string.IsNullOrEmpty(off) || off == "0" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            var lang = Environment.GetEnvironmentVariable("DORMENO_LANGUAGE");
            systemLanguage = string.IsNullOrEmpty(lang) ? SystemLanguage.English
                : Enum.GetNames(typeof(SystemLanguage)).Contains(lang, StringComparer.OrdinalIgnoreCase) ? (SystemLanguage)Enum.Parse(typeof(SystemLanguage), lang, true) : SystemLanguage.Unknown;
            productName = "DormeNo";
            bundleIdentifier = "com.example.game";
            OpenedURLs.Clear();
        }

        /// <summary>
        /// This path can be set here, unlike Unity's read-only one, and reading it creates the
        /// folder.
        /// </summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(_persistent); return _persistent; }
            set { _persistent = Path.GetFullPath(value); }
        }

        public static string streamingAssetsPath => Engine.DataPath + "/StreamingAssets";

        public static void SetReachability(bool online) =>
            internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static void Quit() => Engine.Quit();

        /// <summary>
        /// Unity opens the URL, but here it is only logged and kept.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            OpenedURLs.Add(url);
        }
    }

    public static class SystemInfo
    {
        static SystemInfo() { Defaults(); Engine.Reset += Defaults; }
        /// <summary>
        /// These are fixed values, not read from the machine as Unity does.
        /// </summary>
        static void Defaults() { processorCount = 4; systemMemorySize = 3072; graphicsDeviceType = GraphicsDeviceType.OpenGLES3; }
        public static int processorCount { get; set; }
        public static int systemMemorySize { get; set; }
        public static GraphicsDeviceType graphicsDeviceType { get; set; }
    }

    public static class QualitySettings
    {
        static int _level;
        static QualitySettings() { Engine.Reset += () => _level = 0; }
        public static void SetQualityLevel(int index) => _level = index;
        public static int GetQualityLevel() => _level;
    }
}
