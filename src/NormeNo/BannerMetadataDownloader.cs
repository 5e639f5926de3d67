/*
 * Fetches banner metadata for an ad zone and hands the valid entries to BannerStorage.
 * StartDownload initializes the picture cache, builds the zone URL and starts a coroutine on
 * NormeNoMain. The coroutine waits for connectivity, requests a JSON array, turns each object into
 * a BannerInfo and passes the list to storage, which then downloads the pictures. A failed request
 * is logged and not retried.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeNo {
    internal class BannerMetadataDownloader {
        private const String UrlTemplate = "https://ads.promo-banners.example/www/delivery/jzbl.php?zoneid={0}";

        public static void StartDownload(string zoneId, BannerStorage storage) {
            // Runs before the zoneId check, so the cache is initialized even when no download
            // starts.
            PictureCache.Init();

            if (String.IsNullOrEmpty(zoneId)) {
                Debug.LogError("[Banner] ZoneId is not provided!");
                return;
            }
            String url = String.Format(UrlTemplate, zoneId);
            NormeNoMain.Instance.StartCoroutine(Download(url, storage));
        }

        private static IEnumerator Download(string url, BannerStorage storage) {
            // Polls every 30 seconds until some network is reachable; this checks reachability
            // only, not whether the server answers.
            while (Application.internetReachability == NetworkReachability.NotReachable) {
                Debug.Log("[Banner] Internet is not reachable");
                yield return new WaitForSeconds(30);
            }
            Debug.Log("Getting banners info from url: " + url);
            WWW wwwJson = new WWW(url);
            yield return wwwJson;

            // A failed request ends the coroutine here. Storage keeps its current list, which is
            // empty if nothing was ever stored.
            if (!String.IsNullOrEmpty(wwwJson.error)) {
                Debug.LogWarning("[Banner] Can't get banner data: " + wwwJson.error);
                yield break;
            }

            Debug.Log("[Banner] Banner data downloaded: " + wwwJson.text);

            var banners = ParseBannerInfos(wwwJson.text);
            // Also runs when parsing yields an empty list, which then replaces storage's banners
            // with none.
            storage.PutBannerMetadata(banners);
        }

        private static IEnumerable<BannerInfo> ParseBannerInfos(string text) {
            var bannersMetadata = new List<BannerInfo>();
            Dictionary<string, object>[] bannersMetadataJsonArray;
            try {
                // Expects a top-level JSON array of objects; a single object or malformed text
                // goes to the catch and returns an empty list.
                bannersMetadataJsonArray =
                    JsonConvert.DeserializeObject<Dictionary<string, object>[]>(text);
            } catch (Exception ex) {
                Debug.LogWarning("[Banner] Can't get banner info from json :" + ex);
                return bannersMetadata;
            }

            foreach (var bannerMetadataJson in bannersMetadataJsonArray) {
                // Each item has its own try, so an entry with a missing key is skipped without
                // losing the others. Complete but invalid entries are skipped through IsValid.
                try {
                    var info = new BannerInfo(bannerMetadataJson);
                    if (!info.IsValid()) {
                        Debug.LogWarning("[Banner] Banner " + info.Id + " in not valid");
                        continue;
                    }
                    bannersMetadata.Add(info);
                } catch (Exception ex) {
                    Debug.LogWarning("[Banner] Invalid banner item: " + ex);
                }
            }

            return bannersMetadata;
        }
    }
}
