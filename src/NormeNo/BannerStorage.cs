/*
 * Keeps the current banner list and chooses which banner to show. PutBannerMetadata replaces the
 * list, restores each banner's last-shown time from PlayerPrefs, and downloads missing pictures
 * one at a time. GetBannerToShow picks the cached-picture banner shown longest ago, stamps it with
 * the current time, saves all timestamps and wraps it in a Banner. Timestamps are saved as one
 * JSON object keyed by id, so ids missing from the latest list are dropped at the next save.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace NormeNo {
    internal class BannerStorage {
        private const string ShowCounterKey = "normeno.show_counters";

        /// <summary>
        /// Starts empty, so GetBannerToShow returns null until metadata arrives.
        /// </summary>
        private BannerInfo[] _banners = new BannerInfo[0];

        public void PutBannerMetadata(IEnumerable<BannerInfo> bannerMetadata) {
            _banners = bannerMetadata.ToArray();
            // Must come after the array is replaced, because the saved timestamps are copied onto
            // the new BannerInfo objects.
            LoadTimestamps();
            NormeNoMain.Instance.StartCoroutine(DownloadPictures());
        }

        private IEnumerator DownloadPictures() {
            // Pictures download one after another. A banner becomes eligible only once its file is
            // cached, so early calls to GetBannerToShow may see only some banners.
            foreach (var bannerInfo in _banners) {
                // Files already cached, including one shared by several banners, are not
                // downloaded again.
                if (PictureCache.GetPathByFilename(bannerInfo.Filename) != null) {
                    continue;
                }
                var pictureUrl = bannerInfo.Pic;
                Debug.Log("[Banner] Downloading banner picture from: " + pictureUrl);
                WWW wwwPic = new WWW(pictureUrl);
                yield return wwwPic;
                if (!String.IsNullOrEmpty(wwwPic.error)) {
                    Debug.LogWarning("[Banner] Can't download picture: " + wwwPic.error);
                    continue;
                }
                if (wwwPic.texture == null) {
                    Debug.LogWarning("Picture was downloaded but is null");
                    continue;
                }

                Debug.Log("[Banner] Picture successfully downloaded");
                PictureCache.PutTextureWithFilename(bannerInfo.Filename, wwwPic.texture);
            }
        }

        public Banner GetBannerToShow() {
            var bannerToShow = FindOldestBannerWithPicture();
            
            if (bannerToShow == null) {
                return null;
            }

            // Stamped before saving, so the next call prefers a different banner while others are
            // available.
            bannerToShow.ShowTimestamp = DateTime.Now.ToUnixTimestamp();
            SaveTimestamps();
            
            return new Banner(bannerToShow);
        }

        private BannerInfo FindOldestBannerWithPicture() {
            BannerInfo bannerToShow = null;
            foreach (var bannerInfo in _banners) {
                if (PictureCache.GetPathByFilename(bannerInfo.Filename) == null) {
                    continue;
                }

                // Strict less-than keeps the earlier entry on a tie: with timestamps [0, 0, 500]
                // the first banner is chosen, so never-shown banners go in list order.
                if (bannerToShow == null || bannerInfo.ShowTimestamp < bannerToShow.ShowTimestamp) {
                    bannerToShow = bannerInfo;
                }
            }
            return bannerToShow;
        }

        private void SaveTimestamps() {
            // Builds text such as {"b1":120,"b2":0}, with ids quoted by JsonConvert.ToString and
            // timestamps written as numbers.
            var json = new StringBuilder("{");
            for (var i = 0; i < _banners.Length; i++) {
                if (i > 0) {
                    json.Append(",");
                }
                json.Append(JsonConvert.ToString(_banners[i].Id)).Append(":").Append(_banners[i].ShowTimestamp);
            }
            json.Append("}");

            PlayerPrefs.SetString(ShowCounterKey, json.ToString());
            PlayerPrefs.Save();
        }

        private void LoadTimestamps() {
            var json = PlayerPrefs.GetString(ShowCounterKey);
            if (String.IsNullOrEmpty(json)) {
                return;
            }

            Dictionary<string, string> values;
            try {
                // Numeric values are read into the string dictionary as their text and parsed
                // below.
                values = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            } catch (JsonException) {
                // Counters saved with unquoted ids that are not plain names don't parse; they
                // start again from 0.
                return;
            }
            foreach (var bannerInfo in _banners) {
                if (!values.ContainsKey(bannerInfo.Id)) {
                    continue;
                }
                try {
                    // A value that fails to parse leaves the banner at 0, which makes it the first
                    // candidate to show.
                    bannerInfo.ShowTimestamp = Int32.Parse(values[bannerInfo.Id]);
                } catch (Exception ex) {
                }
            }
        }
    }
}
