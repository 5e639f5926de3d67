/*
 * Window selling the chest product: Start reads the chest price, shows it and wires the button to
 * the shared Buy flow of BuyMeWindow.
 */
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo.UI
{
    public class BuyChest : BuyMeWindow
    {
        [SerializeField]
        protected BuyProduct _buyProduct;

        public override void Start()
        {
            base.Start();
            // Start expects the chest price to be available, since its LocalizedPrice is read
            // directly.
            var price = InAppPurchases.GetPriceInfoByType(InAppType.Chest);
            PurchaseProcessor.ProductPurchased += OnEndPurchase;
            _buyProduct.Init(price.LocalizedPrice);
            _buyProduct.BuyClick += Buy;
        }

        private void OnEndPurchase(string storeId)
        {
            // Unsubscribes on the first ProductPurchased event of any product.
            PurchaseProcessor.ProductPurchased -= OnEndPurchase;

            if (!storeId.Contains("chest"))
            {
                return;
            }
        }

        protected override void ByCurrentInapp()
        {
            // Repeats the connection check made in Buy at the moment of the store call; when it
            // fails, no chest purchase is started.
            if (!PurchaseProcessor.HasInternetConnection)
            {
                var wnd = UIController.OpenWindow("Alert");
                var alert = wnd.GetComponent<Alert>();
                alert.Init(UnityUi.Localization.Localization.Get("MESSAGE_NO_INTERNET"));
                return;
            }
            InAppPurchases.StartBuyingInApp(InAppType.Chest);
        }

        /// <summary>
        /// Removes the purchase subscription if no purchase event ever arrived.
        /// </summary>
        public void OnDestroy()
        {
            PurchaseProcessor.ProductPurchased -= OnEndPurchase;
        }
    }
}
