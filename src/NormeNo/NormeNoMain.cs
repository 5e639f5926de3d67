/*
 * A singleton MonoBehaviour that runs the banner system and hosts all of its coroutines. Init
 * creates the config and starts its refresh, then the storage, the timer and the metadata
 * download. ShowBannerIfPossible checks the enabled flag, the timer and the available banners,
 * then creates or reuses the banner object, shows it, and relays the banner's events as its own.
 * Pausing and destruction save the timer state. Init must run before ShowBannerIfPossible, which
 * uses _config and _bannerTimer without null checks.
 */
using System;
using UnityEngine;

namespace NormeNo {
    public class NormeNoMain : MonoBehaviour {
        public event Action InternetNotReachable;
        public event Action BannerClosed;
        public event Action PageOpened;
        public event Action<string> BannerShown;
    
        /// <summary>
        /// Set by the first Awake. Other classes start coroutines through Instance, so it must
        /// exist before they run.
        /// </summary>
        private static NormeNoMain _instance;
        
        private Config _config;
        private BannerStorage _storage;
        private Banner _banner;
        private BannerTimer _bannerTimer;

        [SerializeField]
        private GameObject _bannerPrefab;

        private GameObject _preinstantiatedBanner;
    
        public GameObject BannerPrefab
        {
            get { return _bannerPrefab; }
        }

        public static NormeNoMain Instance {
            get { return _instance; }
        }

        public void Awake() {
            // A duplicate destroys only its own component, not its GameObject.
            if (_instance != null) {
                Debug.LogWarning("[Banner] NormeNoMain instance already created");
                Destroy(this);
                return;
            }

            DontDestroyOnLoad(gameObject);
            _instance = this;
        }

        public void Init(string zoneId, bool isPaidConfig) {
            // This overload requires the prefab; the other overload accepts a pre-instantiated
            // object instead.
            if (_bannerPrefab == null)
            {
                Debug.LogWarning("[Banner] Banner prefab not set!");
                return;
            }

            Init(zoneId, null, isPaidConfig);
        }
    
        public void Init(string zoneId, GameObject preinstantiatedBanner, bool isPaidConfig) {
            _preinstantiatedBanner = preinstantiatedBanner;
            Debug.Log("[Banner] Initializing banner system. ZoneID: " + zoneId);

            // Either source is enough; when both are set, ShowBannerIfPossible uses the prefab.
            if (_bannerPrefab == null && _preinstantiatedBanner == null)
            {
                Debug.LogWarning("[Banner] Banner prefab not set!");
                return;
            }

            DontDestroyOnLoad(gameObject);

            // The config must exist before the timer, because Reset reads its interval. The
            // coroutine may change that interval later, and Reset picks up the current value.
            _config = new Config();
            _config.UpdateConfig(this, isPaidConfig);
        
            _storage = new BannerStorage();

            _bannerTimer = new BannerTimer(_config);

            // With an empty zoneId no download starts and no banner ever becomes available, but
            // the config and timer still work.
            BannerMetadataDownloader.StartDownload(zoneId, _storage);
        }

        // Shows a banner if possible and returns its ID
        public string ShowBannerIfPossible(IParentalControl parentalControl)
        {
            if (!_config.ShowBannerEnabled)
            {
                Debug.Log("[Banner] Banners disabled");
                return null;
            }

            // Checked before GetBannerToShow, so skipping never writes a show timestamp.
            if (!_bannerTimer.TimeToShowBanner()) {
                Debug.Log("[Banner] Skip banner - show time not exceeded");
                return null;
            }

            _banner = _storage.GetBannerToShow();
            if (_banner == null) {
                Debug.Log("[Banner] No banners to show");
                return null;
            }

            // The countdown restarts as soon as a banner is chosen, before Show, so a failed Show
            // still uses up the interval.
            _bannerTimer.Reset();
            _banner.Closed += OnBannerClosed;
            _banner.InternetNotReachable += OnInternetNotReachable;
            _banner.PageOpened += OnPageOpened;

            GameObject bannerInstance;
            if (_bannerPrefab != null)
            {
                bannerInstance = Instantiate(_bannerPrefab);
            }
            else
            {
                // A reused object is not destroyed in the failure path below.
                bannerInstance = _preinstantiatedBanner;
            }
            // Moves the object to last among its siblings, so in a UI hierarchy it draws on top.
            bannerInstance.transform.SetAsLastSibling();

            try {
                _banner.Show(parentalControl, bannerInstance);
            } catch (Exception ex) {
                Debug.LogError("[Banner] Exception: " + ex);
                if (_bannerPrefab != null)
                {
                    Destroy(bannerInstance);
                }
                return null;
            }

            // The view only becomes visible after the picture loads.
            if (BannerShown != null) {
                // Raised as soon as Show returns, even if the picture load fails later.
                BannerShown(_banner.Id);
            }
            return _banner.Id;
        }
    
        public void OnApplicationPause(bool pauseStatus) {
            if (_bannerTimer == null)
            {
                return;
            }

            // true means the app is pausing and the timer state is saved; false means it is
            // resuming.
            if (pauseStatus) {
                _bannerTimer.OnDeactivate();
            } else {
                _bannerTimer.OnActivate();
            }
        }

        public void OnDestroy() {
            if (_bannerTimer != null) {
                _bannerTimer.OnDeactivate();
            }
        }

        private void OnPageOpened() {
            DispatchEvent(PageOpened);
        }

        private void OnInternetNotReachable() {
            DispatchEvent(InternetNotReachable);
        }

        private void OnBannerClosed() {
            // Detaches from the same banner the handlers were attached to, so a later banner
            // starts with no leftover handlers.
            _banner.Closed -= OnBannerClosed;
            _banner.InternetNotReachable -= OnInternetNotReachable;
        _banner.PageOpened -= OnPageOpened;

            DispatchEvent(BannerClosed);
        }

        private void DispatchEvent(Action evt) {
            if (evt != null) {
                evt();
            }
        }
    }
}
