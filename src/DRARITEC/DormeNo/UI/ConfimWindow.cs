/*
 * SetLogoByCharacterType fills the portrait from the character config, and Confim raises OnConfim
 * and then closes the window.
 */
using System;
using System.Linq;
using DRARITEC.DormeNo.Data;
using DRARITEC.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.UI
{
    // Asks whether to switch to the character whose portrait it shows.
    public class ConfimWindow : Window
    {
        [SerializeField]
        private Image _logo;

        [Dependency]
        public CharacterConfig CharacterConfig { get; set; }

        public event Action OnConfim;

        public void SetLogoByCharacterType(CharacterType characterType)
        {
            var info = CharacterConfig.CharactersImageInfo.FirstOrDefault(x => x.CharacterType == characterType);
            // An unknown character type leaves the previous sprite in place.
            if (info != null)
                _logo.sprite = info.ActiveHUDIcon;
        }

        public void Confim()
        {
            // Subscribers are notified before the window closes.
            if (OnConfim != null) OnConfim();
            Close();
        }
    }
}
