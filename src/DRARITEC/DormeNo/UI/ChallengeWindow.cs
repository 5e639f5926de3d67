/*
 * Window presenting a character's challenge with the image, background and help text from
 * BaseMinigameConfig's comics list. For characters not yet purchased it also hides the NPC
 * briefing and plays a localized call-in sound. Confirm and Cancel raise their events before
 * closing, and while the window is open the active character cannot move.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.DormeNo.Minigames;
using DRARITEC.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.UI
{
    public class ChallengeWindow : Window
    {
        [SerializeField]
        private Image _character;

        [SerializeField]
        private Image _back;

        [SerializeField]
        private Text _text;

        private string _soundName;

        public event Action OnConfim;
        public event Action OnCancel;

        [Dependency]
        public IInAppPurchases InAppPurchases { get; set; }

        [Dependency]
        public BaseMinigameConfig BaseMinigameConfig { get; set; }

        public void Init(CharacterType characterType)
        {
            // Init expects ComicsList to hold an entry for the character, as the result is used
            // without a null check.
            var info = BaseMinigameConfig.ComicsList.FirstOrDefault(x => x.CharacterType == characterType);
            _character.sprite = info.ComicsCharacterImg;
            if (_back != null)
            {
                _back.sprite = info.ComicsBackImg;
            }
            _text.text = info.ComicsHelpText;

            // Purchased characters get the artwork only, without briefing change or sound.
            if (InAppPurchases.IsPurchasedCharacter(characterType))
            {
                return;
            }
            var gps = UIController.OpenedInterface as GameplayInterface;
            if (gps != null)
            {
                gps.NpcWindow.HideBriefing();
            }
            // The key is built from the upper-cased character name, e.g. "SND_TIGCALLIN" for Tig,
            // and the sound name comes from Localization.Get.
            _soundName = UnityUi.Localization.Localization.Get(string.Format("SND_{0}CALLIN", characterType.ToString().ToUpper()));
            Debug.Log("Sound play = " + _soundName);
            MasterAudio.PlaySound(_soundName);
        }

        public void Confim()
        {
            if (OnConfim != null)
            {
                OnConfim();
            }
            Close();
        }

        public void Cancel()
        {
            if (OnCancel != null)
            {
                OnCancel();
            }
            Close();
        }

        /// <summary>
        /// Stops every playing instance of the last call-in sound; does nothing if none was played.
        /// </summary>
        public void StopPurchaseSound()
        {
            if (!string.IsNullOrEmpty(_soundName))
            {
                MasterAudio.StopAllOfSound(_soundName);
            }   
        }

        public override void Open()
        {
            base.Open();
            BlockActiveCharacterMovements();
        }

        public override void Close()
        {
            base.Close();
            UnblockActiveCharacterMovements();
        }
    }
}
