/*
 * Popup showing a character's challenge HUD icon with an offer to buy that character. Init stores
 * the character, sets the icon from CharacterConfig and subscribes to interface loading and
 * product purchases. Either event closes the popup, and Close removes both subscriptions before
 * closing the window.
 */
using System.Linq;
using DRARITEC.DormeNo.Data;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.UI
{
    public class BuddyPopUp : Window
    {
        [SerializeField]
        private Image _challengeCharacter;

        private bool _init;
        private CharacterType _characterType;

        [Dependency]
        public CharacterConfig CharacterConfig { get; set; }

        [Dependency]
        public PurchaseProcessor PurchaseProcessor { get; set; } 

        public void Init(CharacterType character)
        {
            _init = true;
            _characterType = character;
            // With no config entry for the character, the sprite keeps its previous image.
            var info = CharacterConfig.CharactersImageInfo.FirstOrDefault(x => x.CharacterType == character);
            if (info != null)
            {
                _challengeCharacter.sprite = info.ChallengeHUDIcon;
            }

            UIController.InterfaceLoadingStarted += UiControllerOnInterfaceLoadingStarted;
            PurchaseProcessor.ProductPurchased += AfterPurchase;
        }

        private void UiControllerOnInterfaceLoadingStarted(Interface i)
        {
            UIController.InterfaceLoadingStarted -= UiControllerOnInterfaceLoadingStarted;
            Close();
        }

        /// <summary>
        /// Expects the window opened as "BuyMeWindow" to carry a BuyCharacter component, and tags
        /// the purchase source as RelocationChar for statistics.
        /// </summary>
        public void BuyCharacter()
        {
            var wnd = UIController.OpenWindow("BuyMeWindow");
            var buyCharacter = wnd.GetComponent<BuyCharacter>();
            buyCharacter.Init(_characterType, FromInAppChar.RelocationChar);
        }

        public override void Close()
        {
            UIController.InterfaceLoadingStarted -= UiControllerOnInterfaceLoadingStarted;
            PurchaseProcessor.ProductPurchased -= AfterPurchase;
            _init = false;
            base.Close();
        }

        /// <summary>
        /// Closes on any purchased product, not only this character.
        /// </summary>
        private void AfterPurchase(string id)
        {
            Close();
        }
    }
}
