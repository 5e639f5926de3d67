/*
 * Holds the banner display settings: the interval between shows, whether banners are enabled, and
 * whether to show one at the first chance. The constructor starts from defaults and the last saved
 * interval. UpdateConfig starts a coroutine that waits for connectivity, then tries candidate URLs
 * from most to least specific and applies the first config that downloads and parses. If every
 * candidate fails, the current values stay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeNo {
    public class Config {
        /// <summary>
        /// Placeholders: {0} root, {1} lowercased product name, {2} bundle id, {3} file name, {4}
        /// platform. The first template gives Root/bundleId/android/banner_config.json.
        /// </summary>
        private readonly string[] Templates = {
            "{0}/{2}/{4}/{3}",
            "{0}/{2}/{3}",
            "{0}/{1}/{3}",
            "{0}/{3}"
        };

        private const string ShowBannerIntervalKey = "normeno.show_banner_interval";
        private const string FileName = "banner_config.json";
        private const string FileName2 = "banner_config_paid.json";
        private const string Root = "https://cdn.promo-banners.example";

        public Config() {
            ShowBannerEnabled = true;
            ShowBannerFirstTime = false;
            
            // Defaults to 1440 minutes (24 hours) when no interval has been saved.
            var intervalMinutes = PlayerPrefs.GetInt(ShowBannerIntervalKey, 1440);
            ShowBannerInterval = TimeSpan.FromMinutes(intervalMinutes);
        }

        public TimeSpan ShowBannerInterval { get; private set; }
        public bool ShowBannerEnabled { get; private set; }
        public bool ShowBannerFirstTime { get; private set; }

        public void UpdateConfig(MonoBehaviour monoBehaviour, bool isPaidConfig) {
            monoBehaviour.StartCoroutine(UpdateConfigInternal(isPaidConfig));
        }

        private IEnumerator UpdateConfigInternal(bool isPaidConfig) {
            // Polls every 60 seconds until a network is reachable.
            while (Application.internetReachability == NetworkReachability.NotReachable) {
                yield return new WaitForSeconds(60);
            }

            var enabled = true;
            var showFirstTime = false;
            var file = isPaidConfig ? FileName2 : FileName;

            // A failed template falls through to the next one via continue, and the first success
            // stops the loop via break.
            for (int i = 0; i < Templates.Length; i++) {
                string url = String.Format(Templates[i], Root, Application.productName.ToLower(),
                    Application.bundleIdentifier, file, GetPlatform());

                Debug.Log("[Banner] Getting banner config from url: " + url);
                WWW wwwJson = new WWW(url);
                yield return wwwJson;

                if (!String.IsNullOrEmpty(wwwJson.error)) {
                    Debug.LogWarning("[Banner] Can't get banner config: " + wwwJson.error);
                    continue;
                }

                Debug.Log("[Banner] Config downloaded: " + wwwJson.text);

                int showBannerInterval;
                try {
                    var configDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(wwwJson.text);
                    // show_banner_interval is required; if it is missing, an exception is thrown
                    // and this template is skipped.
                    showBannerInterval = Int32.Parse(configDict["show_banner_interval"].ToString());

                    // A missing "enabled" key means enabled, while a present one enables only on
                    // the text "true" in any case. show_first works the same way, so it defaults
                    // to true here, unlike the constructor's false.
                    enabled = !configDict.ContainsKey("enabled") || configDict["enabled"].ToString().ToLower() == "true";

                    showFirstTime =
                        !configDict.ContainsKey("show_first") || configDict["show_first"].ToString().ToLower() == "true";
                } catch (Exception ex) {
                    Debug.LogWarning("Can't parse config: " + ex);
                    continue;
                }

                Debug.Log("[Banner] New interval: " + showBannerInterval + " minutes");
                // Values are applied only after all three have parsed, so a partial parse changes
                // nothing.
                ShowBannerInterval = TimeSpan.FromMinutes(showBannerInterval);

                Debug.Log("[Banner] Show banners: " + enabled);
                ShowBannerEnabled = enabled;
                ShowBannerFirstTime = showFirstTime;

                // Only the interval is saved; enabled and show-first return to the constructor
                // defaults on the next launch until a download succeeds.
                PlayerPrefs.SetInt(ShowBannerIntervalKey, showBannerInterval);
                PlayerPrefs.Save();

                break;
            }
        }

        private static string GetPlatform() {
            // The platform segment is always "android", whatever the runtime platform.
            return "android";
        }
    }
}
