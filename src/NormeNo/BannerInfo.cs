/*
 * Holds one banner's metadata taken from a parsed JSON object: click URL, two tracking URLs,
 * picture URL and id, plus a last-shown timestamp that storage updates. IsValid rejects entries
 * whose URLs lack an accepted prefix or whose id is empty.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace NormeNo {
    public class BannerInfo {
        /// <summary>
        /// All five keys must be present with non-null values. A missing key throws
        /// KeyNotFoundException and a null value throws NullReferenceException, which the parsers
        /// catch per item. A numeric id such as 42 becomes "42".
        /// </summary>
        public BannerInfo(Dictionary<string, object> item) {
            Curl = item["curl"].ToString();
            Turl = item["turl"].ToString();
            Pic = item["pic"].ToString();
            Surl = item["surl"].ToString();
            Id = item["bid"].ToString();
        }

        public string Pic { get; private set; }

        public string Curl { get; private set; }

        public string Turl { get; private set; }

        public string Surl { get; private set; }

        public string Id { get; private set; }
        
        public long ShowTimestamp { get; set; }
        
        public string Filename {
            get { return Path.GetFileName(Pic); }
        }

        public bool IsValid()
        {
            if (!IsValidUrl(Curl))
            {
                Debug.LogWarning("[Banner] CURL is not valid");
                return false;
            }

            if (!IsValidUrl(Turl))
            {
                Debug.LogWarning("[Banner] TURL is not valid");
                return false;
            }

            if (!IsValidUrl(Surl))
            {
                Debug.LogWarning("[Banner] SURL is not valid");
                return false;
            }

            if (!IsValidUrl(Pic)) {
                Debug.LogWarning("[Banner] PIC is not valid");
                return false;
            }

            if (String.IsNullOrEmpty(Id))
            {
                Debug.LogWarning("[Banner] BannerId is not valid");
                return false;
            }

            return true;
        }

        private bool IsValidUrl(string url)
        {
            if (String.IsNullOrEmpty(url) || (!url.StartsWith("http://") && !url.StartsWith("https://") && !url.StartsWith("itms-apps://itunes.apple.com")))
            {
                return false;
            }

            return true;
        }
    }
}
