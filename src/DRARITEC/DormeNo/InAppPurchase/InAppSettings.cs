/*
 * Maps each sold InAppType to a store product id and gives the store each product's kind.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace DRARITEC.DormeNo.InAppPurchase
{
    // The store's products: the chest is bought again and again, the characters once.
    public class InAppSettings
    {
        /// <summary>
        /// A type missing here, Leo among them, counts as not sold for TryType.
        /// </summary>
        public readonly Dictionary<InAppType, string> StoreIds = new Dictionary<InAppType, string>
        {
            { InAppType.All, "com.draritec.dormeno.allchars" },
            { InAppType.Chest, "com.draritec.dormeno.chest" },
            { InAppType.Tig, "com.draritec.dormeno.tig" },
            { InAppType.Yara, "com.draritec.dormeno.yara" },
            { InAppType.Mila, "com.draritec.dormeno.mila" }
        };

        public ProductType TypeOf(InAppType type)
        {
            // Any other type, listed or not, is non-consumable.
            return type == InAppType.Chest ? ProductType.Consumable : ProductType.NonConsumable;
        }
    }
}
