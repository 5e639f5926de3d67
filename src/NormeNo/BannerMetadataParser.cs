/*
 * Turns a JSON array of banner objects into the valid BannerInfo entries, applying the same
 * per-item rules as the downloader's private parser. The whole parse sits under one try, so any
 * failure outside a single item yields an empty array.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace NormeNo {
    public static class BannerMetadataParser {
        public static IEnumerable<BannerInfo> ParseBannerInfos(string text) {
            var bannersMetadata = new List<BannerInfo>();
            
            try {
                var bannersMetadataJsonArray = JsonConvert.DeserializeObject<Dictionary<string, object>[]>(text);
            
                // Entries keep their JSON order; a broken item is logged and skipped.
                foreach (var bannerMetadataJson in bannersMetadataJsonArray) {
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
            } catch (Exception ex) {
                Debug.LogWarning("[Banner] Error parsing banners metadata");    
                return new BannerInfo[0];
            }
        }
    }
}
