/*
 * Initialization starts once the container has injected both dependencies; the store answers
 * through OnInitialized or OnInitializeFailed, and only a success sets Controller, which Buy and
 * the price lookups need. Each completed purchase is written to PlayerPrefs and saved before
 * ProductPurchased is raised with its store id.
 */
using System;
using DRARITEC.Album;
using UnityDI;
using UnityEngine;
using UnityEngine.Purchasing;

namespace DRARITEC.DormeNo.InAppPurchase
{
    // The store's listener: it starts Unity IAP with the products of InAppSettings, keeps what was
    // bought in PlayerPrefs and tells the windows how a purchase ended. A bought chest is a premium
    // sticker pack.
    public class PurchaseProcessor : IStoreListener, IDependent
    {
        [Dependency]
        public InAppSettings InAppSettings { get; set; }

        [Dependency]
        public AlbumState AlbumState { get; set; }

        public IStoreController Controller { get; private set; }

        public event Action<string> ProductPurchased;

        public event Action PurchaseFaild;

        public bool HasInternetConnection
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        public void OnInjected()
        {
            // Every product of InAppSettings is declared with its kind before the store starts.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var product in InAppSettings.StoreIds)
                builder.AddProduct(product.Value, InAppSettings.TypeOf(product.Key));
            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsBought(string storeId)
        {
            // GetInt gives 0 for a missing key, so an unknown or never bought id reads as not
            // bought.
            return PlayerPrefs.GetInt("Purchased_" + storeId) == 1;
        }

        public bool HasBoughtAnything
        {
            get { return PlayerPrefs.GetInt("DonatPlayer") == 1; }
        }

        public void Buy(string storeId)
        {
            // Before the store is ready nothing answers; the window's own timeout ends the wait.
            if (Controller == null)
            {
                Debug.LogWarning("The store is not ready to buy " + storeId);
                return;
            }
            Controller.InitiatePurchase(storeId);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Controller = controller;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Controller stays null, so Buy only warns and prices stay null.
            Debug.LogWarning("In-app purchases unavailable: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            var storeId = e.purchasedProduct.definition.id;
            Debug.Log("Purchased " + storeId);
            // Any purchase, a chest too, marks the player as having paid.
            PlayerPrefs.SetInt("DonatPlayer", 1);
            if (storeId == InAppSettings.StoreIds[InAppType.Chest])
            {
                // The chest gets no Purchased_ flag, so IsBought stays false for it and each buy
                // adds one more premium pack.
                var pack = AlbumState.Container.Resolve<StickersPack>("PremiumStickerPack");
                pack.SetPremium();
                AlbumState.AddStickerPack(pack, null);
            }
            else
            {
                PlayerPrefs.SetInt("Purchased_" + storeId, 1);
            }
            // Saved before listeners run, so the flags hold whatever the windows do next.
            PlayerPrefs.Save();
            if (ProductPurchased != null) ProductPurchased(storeId);
            // Complete tells Unity IAP the product is delivered and the purchase can be finished.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Debug.Log("Purchase failed: " + reason);
            if (PurchaseFaild != null) PurchaseFaild();
        }
    }
}
