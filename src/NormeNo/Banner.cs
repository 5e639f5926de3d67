/*
 * Runs one banner's on-screen lifecycle. Show binds to the IBannerView under the given object,
 * subscribes to its clicks, and starts a coroutine on NormeNoMain that loads the cached picture,
 * reports a show and displays it. A tap either opens the destination link directly or goes through
 * parental control, whose AgeConfirmed leads to OpenDestPage; that sends click tracking, opens the
 * URL and closes. Close unsubscribes everything, hides the view and raises Closed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace NormeNo {
    internal class Banner {
        private readonly BannerInfo _bannerInfo;

        private GameObject _bannerInstance;

        private IParentalControl _parentalControl;

        public event Action InternetNotReachable;
        public event Action Closed;
        public event Action PageOpened;

        public Banner(BannerInfo bannerInfo) {
            _bannerInfo = bannerInfo;
        }

        public string Id {
            get { return _bannerInfo.Id; }
        }

        public bool IsPictureInCache() {
            return PictureCache.GetPathByFilename(_bannerInfo.Filename) != null;
        }

        /// <summary>
        /// parentalControl may be null, in which case taps open the page without a check. If no
        /// IBannerView is found, this throws before storing anything, so the caller must dispose of
        /// bannerInstance.
        /// </summary>
        public void Show(IParentalControl parentalControl, GameObject bannerInstance) {
            _parentalControl = parentalControl;
            
            IBannerView view = bannerInstance.GetComponentInChildren<IBannerView>();
            if (view == null)
            {
                throw new Exception("Can't find BannerView component");
            }

            _bannerInstance = bannerInstance;
            view.BannerClicked += Tap;
            view.CloseClicked += CloseClicked;
            
            // This class is not a MonoBehaviour, so the coroutine runs on the NormeNoMain
            // singleton, which must already exist.
            NormeNoMain.Instance.StartCoroutine(LoadPictureAndShow(view));
        }

        public void Tap() {
            Debug.Log("Tap");
            
            // Checked first, so no parental gate is shown while offline and no click is tracked.
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                Debug.Log("[Banner] Internet not reachable");
                DispatchEvent(InternetNotReachable);
                return;
            }
            
            if (_parentalControl != null) {
                // The handler is attached once however often the banner is tapped, and removed in
                // OpenDestPage or Close.
                _parentalControl.AgeConfirmed -= OpenDestPage;
                _parentalControl.AgeConfirmed += OpenDestPage;
                _parentalControl.ShowParentalControl();
            } else {
                OpenDestPage();
            }
        }

        public void Close() {
            Debug.Log("[Banner] Closing banner");
            // Once _bannerInstance is cleared, later calls stop here, so Closed fires at most once
            // per Show.
            if (_bannerInstance == null) {
                return;
            }
            var bannerView = _bannerInstance.GetComponentInChildren<IBannerView>();
            if (bannerView != null)
            {
                bannerView.BannerClicked -= Tap;
                bannerView.CloseClicked -= CloseClicked;
            }
            
            if (_parentalControl != null) {
                _parentalControl.AgeConfirmed -= OpenDestPage;
            }

            _bannerInstance.GetComponentInChildren<IBannerView>().Hide();

            _bannerInstance = null;

            DispatchEvent(Closed);
        }

        private IEnumerator LoadPictureAndShow(IBannerView view) {
            // Reads the local copy that BannerStorage saved through PictureCache, not the remote
            // Pic URL.
            var pictureUrl = "file://" + PictureCache.GetPathByFilename(_bannerInfo.Filename);
            Debug.Log("[Banner] Downloading banner picture from: " + pictureUrl);
            WWW wwwPic = new WWW(pictureUrl);
            yield return wwwPic;
            
            // On failure nothing is displayed and no show is tracked, but the view stays
            // subscribed until Close.
            if (!String.IsNullOrEmpty(wwwPic.error)) {
                Debug.LogWarning("[Banner] Can't download picture: " + wwwPic.error);
                yield break;
            }

            Debug.Log("[Banner] Picture successfully downloaded");
            // A show is tracked only after the picture has actually loaded.
            SendShowStatistics();
            view.Show(wwwPic.texture);
        }

        private void OpenDestPage() {
            if (_parentalControl != null) {
                // Detached first, so a repeated age confirmation cannot open the page a second
                // time.
                _parentalControl.AgeConfirmed -= OpenDestPage;
            }
            
            SendClickStatistics();
            
            Debug.Log("[Banner] Opening url " + _bannerInfo.Curl);
            Application.OpenURL(_bannerInfo.Curl);

            // Raised before Close, so listeners receive PageOpened before Closed.
            DispatchEvent(PageOpened);

            Close();
        }

        private void SendClickStatistics() {
            NormeNoMain.Instance.StartCoroutine(SendStatisticsCoroutine(_bannerInfo.Turl));
        }

        private void SendShowStatistics() {
            NormeNoMain.Instance.StartCoroutine(SendStatisticsCoroutine(_bannerInfo.Surl));
        }

        /// <summary>
        /// Fire-and-forget: the outcome is only logged and a failed request is not retried.
        /// </summary>
        private IEnumerator SendStatisticsCoroutine(String trackingUrl) {
            Debug.Log("[Banner] Sending tracking request: " + trackingUrl);
            
            WWW www = new WWW(trackingUrl);
            yield return www;

            if (www.error != null) {
                Debug.LogError("[Banner] Error sending tracking request: " + www.error);
            } else {
                Debug.Log("[Banner] Sending tracking request succeeded");
            }
        }

        private void CloseClicked() {
            Close();
        }

        /// <summary>
        /// An event with no subscribers is null, hence the check.
        /// </summary>
        private void DispatchEvent(Action evt) {
            if (evt != null) {
                evt();
            }
        }
    }
}
