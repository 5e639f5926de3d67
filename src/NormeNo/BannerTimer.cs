/*
 * Counts down the time until the next banner may show, using wall-clock time. Each read of Timeout
 * subtracts the time elapsed since the last check, and Reset restarts the countdown from the
 * configured interval. The remaining seconds and the last check time are saved to PlayerPrefs on
 * deactivation and reloaded on construction, so time spent with the app closed still counts.
 */
using UnityEngine;
using System;

namespace NormeNo {
    public class BannerTimer {
        private readonly Config _config;
        private TimeSpan _timeout = TimeSpan.Zero;

        private DateTime _lastTimeoutCheck = _origin;

        private const string LastCheckTimeKey = "normeno.last_check_time";
        private const string TimeoutKey = "normeno.timeout";

        public BannerTimer(Config config) {
            _config = config;
            LoadState();
        }

        /// <summary>
        /// Zero or negative means a banner is due. With no saved state the timeout loads as 0, so
        /// the first check is due at once.
        /// </summary>
        public bool TimeToShowBanner() {
            return Timeout <= TimeSpan.Zero;
        }

        public void Reset() {
            Timeout = _config.ShowBannerInterval;
        }

        public void OnDeactivate() {
            SaveState();
        }

        public void OnActivate() {
            // Reloads only while _lastTimeoutCheck still equals _origin, meaning nothing was saved
            // and Timeout has not been read since construction. Otherwise the in-memory state is
            // kept.
            if (_lastTimeoutCheck > _origin) {
                return;
            }
            LoadState();
        }

        private TimeSpan Timeout {
            get {
                UpdateTimeout();
                return _timeout;
            }
            set {
                _lastTimeoutCheck = DateTime.Now;
                _timeout = value;
            }
        }

        private void UpdateTimeout() {
            DateTime now = DateTime.Now;
            
            // If the clock went backwards nothing is subtracted, and the check time simply moves
            // to now.
            if (now > _lastTimeoutCheck) {
                _timeout -= (now - _lastTimeoutCheck);
            }
            _lastTimeoutCheck = now;
        }

        private void SaveState() {
            UpdateTimeout();

            // Stored as whole seconds with fractions dropped, so 90.7 s is saved as 90.
            PlayerPrefs.SetInt(TimeoutKey, (int) _timeout.TotalSeconds);
            PlayerPrefs.SetInt(LastCheckTimeKey, (int) (_lastTimeoutCheck - _origin).TotalSeconds);
            PlayerPrefs.Save();

            Debug.Log("[Banner] State saved");
            Debug.Log("[Banner] Last timeout check: " + _lastTimeoutCheck);
            Debug.Log("[Banner] Timeout: " + _timeout.TotalSeconds);
        }

        private void LoadState() {
            _lastTimeoutCheck = _origin.AddSeconds(PlayerPrefs.GetInt(LastCheckTimeKey, 0));
            _timeout = TimeSpan.FromSeconds(PlayerPrefs.GetInt(TimeoutKey, 0));

            // A saved check time in the future means the clock moved back. For example, a check
            // saved 100 s ahead with 300 s left becomes 200 s left, checked now.
            if (DateTime.Now < _lastTimeoutCheck) {
                _timeout -= (_lastTimeoutCheck - DateTime.Now);
                _lastTimeoutCheck = DateTime.Now;
            }

            Debug.Log("[Banner] State loaded");
            Debug.Log("[Banner] Last timeout check: " + _lastTimeoutCheck);
            Debug.Log("[Banner] Timeout: " + _timeout.TotalSeconds);
        }
        
        private static readonly DateTime _origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
