/*
 * Base purchase window that drives a store purchase. Buy raises ConfirmBuy, then either shows a
 * no-internet alert or calls BuyStep2. BuyStep2 lets the subclass start the purchase in
 * ByCurrentInapp, opens a loading circle, starts a 40-second timeout and listens for success and
 * failure from PurchaseProcessor. Success, failure and the timeout each run StopLoading, which
 * removes both handlers and closes this window and the loading circle. Success also grants premium
 * sticker packs unless the product is a chest.
 */
using System;
using DRARITEC.Album;
using DRARITEC.UI;
using UnityDI;
using UniRx;
using UnityEngine;

namespace DRARITEC.DormeNo.UI
{
    public class BuyMeWindow : Window
    {
        /// <summary>
        /// Set by BuyStep2; StopLoading closes it, so StopLoading needs BuyStep2 to have run first.
        /// </summary>
        private LoadingWindow _loading;
        private bool _isAgeConfirmed;
        private int _ageFaildCounter;

        /// <summary>
        /// Set by subclasses for the all-characters purchase and read by BuyCharacter when choosing
        /// the product.
        /// </summary>
        protected bool isAllClick;

        [Dependency]
        public InAppPurchase.IInAppPurchases InAppPurchases { get; set; }

        [Dependency]
        public InAppPurchase.PurchaseProcessor PurchaseProcessor { get; set; }

        [Dependency]
        public AlbumState AlbumState { get; set; }

        [Dependency]
        public Container Container { get; set; }

        public event Action ConfirmBuy;

        public override void Start()
        {
            base.Start();
            _isAgeConfirmed = false;
            _ageFaildCounter = 0;
        }

        /// <summary>
        /// Subclasses override this to start the actual store purchase; the base starts none.
        /// </summary>
        protected virtual void ByCurrentInapp()
        {
        }

        /// <summary>
        /// A store id containing "chest" grants nothing here and is checked first. One containing
        /// "allchars" grants three premium packs, the last added with "MultiRewardContent"; any
        /// other id grants one pack.
        /// </summary>
        protected virtual void AfterPurchase(string storeId)
        {
            // Runs first so both handlers are removed and the windows closed before any reward is
            // added.
            StopLoading();
            if (storeId.Contains("chest"))
            {
                return;
            }
            if (storeId.Contains("allchars"))
            {
                var pack1 = Container.Resolve<StickersPack>("PremiumStickerPack");
                pack1.SetPremium();
                var pack2 = Container.Resolve<StickersPack>("PremiumStickerPack");
                pack2.SetPremium();
                var pack3 = Container.Resolve<StickersPack>("PremiumStickerPack");
                pack3.SetPremium();
                AlbumState.CustomAddStickerPack(pack1, null);
                AlbumState.CustomAddStickerPack(pack2, null);
                AlbumState.AddStickerPack(pack3, "MultiRewardContent");
            }
            else
            {
                var pack = Container.Resolve<StickersPack>("PremiumStickerPack");
                pack.SetPremium();
                AlbumState.AddStickerPack(pack, null);
            }
        }

        protected virtual void AfterFaild()
        {
            StopLoading();

            var wnd = UIController.OpenWindow("Alert");
            var alert = wnd.GetComponent<Alert>();
            alert.Init(UnityUi.Localization.Localization.Get("PURCHASE_FAILED"));
        }

        public void Buy()
        {
            if (ConfirmBuy != null)
            {
                ConfirmBuy();
            }

            if (!PurchaseProcessor.HasInternetConnection)
            {
                var wnd = UIController.OpenWindow("Alert");
                var alert = wnd.GetComponent<Alert>();
                alert.Init(UnityUi.Localization.Localization.Get("MESSAGE_NO_INTERNET"));
            }
            else
            {
                BuyStep2();
            }
        }


        private void IsAgeConfirmed()
        {
            _isAgeConfirmed = true;
        }

        private void ParentControlWndClosed(Window wnd)
        {
            if (_isAgeConfirmed)
            {
                _isAgeConfirmed = false;
                BuyStep2();
            }
            else
            {
                isAllClick = false;
            }
        }

        private void AgeFailed()
        {
            _ageFaildCounter++;
            if (_ageFaildCounter >= 3)
            {
                var wnd = UIController.OpenWindow("Alert");
                var alert = wnd.GetComponent<Alert>();
                alert.Init(UnityUi.Localization.Localization.Get("PARENTSCONTROL_FAIL"));
            }
        }

        public void BuyStep2()
        {
            ByCurrentInapp();
            var wnd = UIController.OpenWindow("LoadingCircle");
            _loading = wnd.GetComponent<LoadingWindow>();
            // AddTo ties the timer's subscription to this GameObject, so it is disposed when the
            // object is destroyed.
            Observable.Timer(TimeSpan.FromSeconds(40))
                .Subscribe(_ => { EmergencyShutdown(); })
                .AddTo(gameObject);
            PurchaseProcessor.ProductPurchased += AfterPurchase;
            PurchaseProcessor.PurchaseFaild += AfterFaild;
        }

        private void EmergencyShutdown()
        {
            StopLoading();
            var wnd = UIController.OpenWindow("Alert");
            var alert = wnd.GetComponent<Alert>();
            alert.Init(UnityUi.Localization.Localization.Get("PURCHASE_FAILED"));
        }

        /// <summary>
        /// Removes both purchase handlers, then closes this window and the loading window.
        /// </summary>
        private void StopLoading()
        {
            PurchaseProcessor.ProductPurchased -= AfterPurchase;
            PurchaseProcessor.PurchaseFaild -= AfterFaild;

            Close();
            _loading.Close();
        }
    }
}
