/*
 * Shows an Appodeal video through the wrapper and pauses the game model while it is visible. Init
 * subscribes to the close event before initializing the wrapper. Closing clears the visible flag,
 * resumes the game and raises Closed.
 */
using System;
using DRARITEC.UI;
using UnityDI;
using UnityDI.SceneObjectBinding;
using DRARITEC.Model;
using DRARITEC.AppodealAds;

namespace DRARITEC.Banner
{
    public class AppodealBannerSystem : SceneObject, IBannerSystem
    {
        [Dependency]
        public BaseUiController UiController { private get; set; }

        [Dependency]
        public AppodealWrapper AppodealWrapper { get; set; }

        [Dependency]
        public GameModel GameModel { get; set; }

        public bool BannerVisible { get; private set; }

        public event Action Closed;

        public override void Awake()
        {
            base.Awake();
        }

        public void Init()
        {
            AppodealWrapper.BannerClosed += OnBannerClosed;
            AppodealWrapper.Init(false);
        }

        public void OnDestroy()
        {
            // Removes the handler that Init attached, so a destroyed object receives no later
            // close events.
            AppodealWrapper.BannerClosed -= OnBannerClosed;
        }

        public bool ShowBannerIfPossible()
        {
            // The visible flag follows ShowVideo's result, and the game is paused only when
            // ShowVideo reports success.
            BannerVisible = AppodealWrapper.ShowVideo();

            if (BannerVisible)
               GameModel.Pause();

            return BannerVisible;
        }

        private void OnBannerClosed()
        {
            BannerVisible = false;
            GameModel.Play();
            Closed?.Invoke();
        }
    }
}
