/*
 * Purchase window for one character or for all characters, built on BuyMeWindow's flow. Init shows
 * the portrait, fills in the prices and wires both buttons to Buy. BuyAll sets isAllClick first,
 * and ByCurrentInapp then picks either the all-characters product or the one named like the
 * character. AfterPurchase adds a statistics event on top of the base rewards.
 */
using System;
using DRARITEC.Banner;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.Statistics;
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo.UI
{
    public class BuyCharacter : BuyMeWindow
    {
        [SerializeField]
        protected BuyProduct _buyCharacter;

        [SerializeField]
        protected BuyProduct _buyAll;

        [SerializeField]
        private GameObject _leo;
        [SerializeField]
        private GameObject _tig;
        [SerializeField]
        private GameObject _yara;
        [SerializeField]
        private GameObject _mila;

        private CharacterType _currentCharacter;
        public event Action CancelBuy;
        private InAppType _buyType;
        private FromInAppChar _fromInapp;

        [Dependency]
        public BannerManager BannerManager { get; set; }

        public void Init(CharacterType characterType, FromInAppChar fromInapp)
        {
            _fromInapp = fromInapp;
            _currentCharacter = characterType;
            // Cleared so an all-characters tap from an earlier use does not carry into this
            // purchase.
            isAllClick = false;
            // Characters without a case here, such as Kuba, leave every portrait hidden.
            switch (characterType)
            {
                case CharacterType.Leo:
                    _leo.SetActive(true);
                    break;
                case CharacterType.Tig:
                    _tig.SetActive(true);
                    break;
                case CharacterType.Yara:
                    _yara.SetActive(true);
                    break;
                case CharacterType.Mila:
                    _mila.SetActive(true);
                    break;
            }
            // When prices are missing neither button's Init runs, so the buttons keep their
            // Inspector state.
            if (InAppPurchases.IsPricesLoaded)
            {
                var price = InAppPurchases.GetPriceInfoByCharacter(characterType);
                if (price != null)
                {
                    _buyCharacter.Init(price.LocalizedPrice);
                    var allprice = InAppPurchases.GetPriceInfoByType(InAppType.All);
                    // The all-characters price is shown only when it and the single character's
                    // price exist.
                    if (allprice != null)
                    {
                        _buyAll.Init(allprice.LocalizedPrice);
                    }
                }
                else
                {
                    Debug.LogWarning("Price not loaded");
                }
            }
            else
            {
                Debug.LogWarning("Price not loaded");
            }

            // A window handed back again (a double tap) is initialised again: one handler each.
            _buyCharacter.BuyClick -= Buy;
            _buyAll.BuyClick -= BuyAll;
            _buyCharacter.BuyClick += Buy;
            _buyAll.BuyClick += BuyAll;
        }

        private void BuyAll()
        {
            isAllClick = true;
            Buy();
        }

        protected override void ByCurrentInapp()
        {
            if (!isAllClick)
            {
                // Relies on InAppType having a value with the same name as the character.
                // CharacterType.Tig becomes InAppType.Tig, and a missing name makes Enum.Parse
                // throw ArgumentException.
                _buyType = (InAppType)Enum.Parse(typeof(InAppType), _currentCharacter.ToString());
            }
            else
            {
                _buyType = InAppType.All;
            }
            InAppPurchases.StartBuyingInApp(_buyType);
        }

        protected override void AfterPurchase(string storeId)
        {
            base.AfterPurchase(storeId);
            // Event names look like "Inapp_All_RelocationChar", built from the enum names of the
            // product type and the source.
            StatsCollector.LogEvent(string.Format("Inapp_{0}_{1}", _buyType, _fromInapp), null);
        }

        protected override void AfterFaild()
        {
            base.AfterFaild();
        }

        /// <summary>
        /// Raises CancelBuy and closes, then initialises the banner manager the first time or
        /// otherwise shows a banner if possible.
        /// </summary>
        public void Cancel()
        {
            if (CancelBuy != null)
            {
                CancelBuy();
            }
            Close();
            if (!BannerManager.Inited)
            {
                BannerManager.Init();
            }
            else
            {
                BannerManager.ShowBannerIfPossible();
            }

        }
    }
}
