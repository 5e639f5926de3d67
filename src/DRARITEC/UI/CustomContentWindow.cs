/*
 * A window that loads a prefab by path from the controller's UI bundle and places it inside its
 * content placeholder. SetContent starts an asynchronous load and subscribes to it. When the
 * request completes, ContentResourceLoaded destroys any earlier content and instantiates the new
 * prefab. Close and SetContent dispose the subscription, so a load they interrupt never places its
 * content.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.UI;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using UniRx;

namespace DRARITEC.UI
{
    public class CustomContentWindow : Window {

        /// <summary>
        /// Defaults to the Window's _appearingPart; overrides can choose another parent for the
        /// content.
        /// </summary>
        protected virtual GameObject ContentPlaceholder
        {
            get
            {
                return _appearingPart;
            }
        }

        public GameObject Content
        {
            get;
            private set;
        }

        public string ContentName
        {
            get
            {
                return Content.name;
            }
        }

        private IDisposable _disposable;
        protected AssetBundleRequest _request;

        public override void Close()
        {
            base.Close();
            // Disposing stops content from being put into a window that has closed; there is
            // nothing to dispose if SetContent was never called.
            if (_disposable != null)
            {
                _disposable.Dispose();
            }
        }

        protected virtual void ContentResourceLoaded()
        {
            if (Content != null)
            {
                Destroy(Content);
            }

            var prefab = _request.asset;
            // The instance is parented, scaled to one, centred, and stretched to its anchors with
            // zero offsets.
            Content = Instantiate(prefab) as GameObject;

            Content.transform.SetParent(ContentPlaceholder.transform);
            Content.transform.localScale = Vector3.one;
            Content.transform.localPosition = Vector3.zero;

            var rect = Content.GetComponent<RectTransform>();
            rect.offsetMax = rect.offsetMin = Vector2.zero;
        }

        public virtual void SetContent(string contentPrefabPath)
        {
            // A load still pending from an earlier call is dropped, so only the last content is put in.
            if (_disposable != null)
            {
                _disposable.Dispose();
            }
            var uiController = UIController as UIController;
            // The controller is cast to UIController to reach BundleUi, which must already be
            // loaded.
            _request = uiController.BundleUi.LoadAssetAsync<GameObject>(contentPrefabPath);

            _disposable = _request.AsObservable().
                DoOnCompleted(ContentResourceLoaded).
                Subscribe();
        }
    }
}
