/*
 * Answers from the PlayerPrefs flags PurchaseProcessor keeps and from the store controller it
 * holds; TryType maps a character to the InAppType of the same name that has a store id.
 */
using System;
using DRARITEC.Album;
using UnityDI;

namespace DRARITEC.DormeNo.InAppPurchase
{
    // What the game asks about purchases. Leo comes with the game, Kuba with the filled album; the other
    // characters are bought one by one or all together.
    public class InAppPurchases : IInAppPurchases
    {
        [Dependency]
        public PurchaseProcessor PurchaseProcessor { get; set; }

        [Dependency]
        public InAppSettings InAppSettings { get; set; }

        [Dependency]
        public AlbumState AlbumState { get; set; }

        public bool IsPricesLoaded
        {
            // The store sets Controller only on successful initialization, so until then prices
            // are null.
            get { return PurchaseProcessor.Controller != null; }
        }

        public bool IsPurchasedCharacter(CharacterType character)
        {
            if (character == CharacterType.Leo) return true;
            if (character == CharacterType.Kuba) return AlbumState.IsFilled;
            InAppType type;
            // The all-characters product unlocks each character; otherwise the character's own
            // product must be bought, for example Tig through InAppType.Tig.
            return PurchaseProcessor.IsBought(InAppSettings.StoreIds[InAppType.All])
                || TryType(character, out type) && PurchaseProcessor.IsBought(InAppSettings.StoreIds[type]);
        }

        public bool IsDonatPlayer()
        {
            return PurchaseProcessor.HasBoughtAnything;
        }

        public PriceInfo GetPriceInfoByCharacter(CharacterType character)
        {
            InAppType type;
            // Leo has an InAppType but no store id, and Kuba has no InAppType, so both give null.
            return TryType(character, out type) ? GetPriceInfoByType(type) : null;
        }

        public PriceInfo GetPriceInfoByType(InAppType type)
        {
            string storeId;
            // Null when the store is not ready, the type has no store id, or the store lacks that
            // product.
            var product = IsPricesLoaded && InAppSettings.StoreIds.TryGetValue(type, out storeId)
                ? PurchaseProcessor.Controller.products.WithID(storeId) : null;
            return product == null ? null : new PriceInfo { LocalizedPrice = product.metadata.localizedPriceString };
        }

        public void StartBuyingInApp(InAppType type)
        {
            // The type must have a store id, or the lookup throws KeyNotFoundException.
            PurchaseProcessor.Buy(InAppSettings.StoreIds[type]);
        }

        // A character that the store sells.
        private bool TryType(CharacterType character, out InAppType type)
        {
            type = default(InAppType);
            if (!Enum.IsDefined(typeof(InAppType), character.ToString())) return false;
            type = (InAppType)Enum.Parse(typeof(InAppType), character.ToString());
            return InAppSettings.StoreIds.ContainsKey(type);
        }
    }
}
