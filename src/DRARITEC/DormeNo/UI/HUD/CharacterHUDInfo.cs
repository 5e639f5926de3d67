/*
 * A click on the portrait raises OnSelectCharacter with this component and leaves the choice to
 * its listener. The animator trigger and the active icon are set from outside. CharacterModel is
 * looked up in the injected GameModel by the serialized character type on each read.
 */
using System;
using DRARITEC.DormeNo.Model;
using DRARITEC.Model;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.UI.HUD
{
    // One character's portrait in the character picker; tapping it selects the character.
    public class CharacterHUDInfo : SceneObject, IPointerClickHandler
    {
        [SerializeField]
        private CharacterType _characterType;

        [SerializeField]
        private GameObject _activeIcon;

        [SerializeField]
        private Animator _animator;

        public Sprite ChoosenSprite;
        public Sprite BuddySprite;
        public Sprite TroubledSprite;
        public Image SleepCharacterFill;
        public GameObject LockIcon;

        [Dependency]
        public GameModel GameModel { get; set; }

        public event Action<CharacterHUDInfo> OnSelectCharacter;

        public CharacterType CharacterType
        {
            get { return _characterType; }
        }

        public CharacterModel CharacterModel
        {
            // Nothing is cached, so each read asks GameModel again.
            get { return GameModel.GetCharacterModelByType(_characterType); }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The handler passes no pointer data, so listeners tell the portraits apart by the
            // instance they get.
            if (OnSelectCharacter != null) OnSelectCharacter(this);
        }

        public void SetAnimationTrigger(string trigger)
        {
            // Without an animator assigned, trigger calls do nothing.
            if (_animator != null) _animator.SetTrigger(trigger);
        }

        public void SetActivateCharacterIcon(bool isActive)
        {
            if (_activeIcon != null) _activeIcon.SetActive(isActive);
        }
    }
}
