/*
 * Handles a click on a character placed in a location. The clicked object's id is mapped to a
 * character; if that character is not already active, a confirm window opens for a bought
 * character and a buy window for one that has not been bought. Confirming calls
 * GameModel.OnCharacterChanging before ChangeCharacter.
 */
namespace DRARITEC.DormeNo
{
    using DRARITEC.DormeNo.InAppPurchase;
    using DRARITEC.DormeNo.UI;
    using DRARITEC.Model;
    using DRARITEC.UI;
    using UnityDI;
    using UnityEngine;

    public class RestCharacterInteractive : UserInputClickInteractiveObject
    {
        [Dependency]
        public BaseUiController UIController { get; set; }

        [Dependency]
        public IInAppPurchases InAppPurchases { get; set; }

        [Dependency]
        public GameModel GameModel { get; set; }

        private ConfimWindow _confimWin;
        private CharacterType _character;

        public override void ClickInteractiveObject()
        {
            // An id not listed here leaves the character from the previous click, or the enum
            // default on the first click.
            switch (InteractiveObjectId)
            {
                case SceneInteractiveObjects.Tig: _character = CharacterType.Tig; break;
                case SceneInteractiveObjects.Leo: _character = CharacterType.Leo; break;
                case SceneInteractiveObjects.Yara: _character = CharacterType.Yara; break;
                case SceneInteractiveObjects.Mila: _character = CharacterType.Mila; break;
                case SceneInteractiveObjects.Kuba: _character = CharacterType.Kuba; break;
                default: break;
            }

            ChooseCharacter();
        }

        public void ChooseCharacter()
        {
            // Clicking the character that is already active does nothing.
            if (_character != GameModel.ActiveCharacter.CharacterType)
            {
                bool isBoughtEvent = InAppPurchases.IsPurchasedCharacter(_character);
                if (isBoughtEvent)
                {
                    // Each click opens a new confirm window and subscribes ConfimChoose to it.
                    _confimWin = UIController.OpenWindow("ConfimCharacterWindow").GetComponent<ConfimWindow>();                    
                    _confimWin.OnConfim += ConfimChoose;
                    _confimWin.SetLogoByCharacterType(_character);
                }
                else
                {
                    BuyCharacter();
                }
            }
        }

        public void ConfimChoose()
        {
            GameModel.OnCharacterChanging(_character);
            GameModel.ChangeCharacter(_character);
            // Unsubscribes from the window just used, so a window opened by a later click is not
            // confirmed twice.
            _confimWin.OnConfim -= ConfimChoose;
        }

        public void BuyCharacter()
        {
            var buyWin = UIController.OpenWindow("BuyMeWindow").GetComponent<BuyCharacter>();
            buyWin.Init(_character, FromInAppChar.OnLocationChar);
        }
    }
}
