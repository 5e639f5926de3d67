/*
 * Purchase questions and actions for windows; PriceInfo only carries the store's localized price
 * text, and prices depend on IsPricesLoaded.
 */
namespace DRARITEC.DormeNo.InAppPurchase
{
    public class PriceInfo
    {
        public string LocalizedPrice { get; set; }
    }

    public interface IInAppPurchases
    {
        bool IsPricesLoaded { get; }

        bool IsPurchasedCharacter(CharacterType character);

        bool IsDonatPlayer();

        PriceInfo GetPriceInfoByCharacter(CharacterType character);

        PriceInfo GetPriceInfoByType(InAppType type);

        void StartBuyingInApp(InAppType type);
    }
}
