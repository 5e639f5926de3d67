/*
 * A tree that falls once the click progress reaches full and remembers that across sessions
 * through the PlayerPrefs key "TreeIsFallen". Awake restores the fallen pose. Start records the
 * starting rotation and shows the tutorial objects only when fallen. Each click plays a sound,
 * advances progress through the base class, and on reaching 1 plays the fall sound and saves.
 */
using DRARITEC.Audio;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    public class FallTreeUserInputClickInteractiveObject : UserInputClickWithProgressInteractiveObject
    {
        [SerializeField]
        private Vector3 _fallenRotation;

        [SerializeField]
        private bool _isFallen;

        private Vector3 _startRotation;

        [SerializeField]
        private GameObject[] _tutorialObjects;

        public override void Awake()
        {
            base.Awake();

            if (PlayerPrefs.HasKey("TreeIsFallen"))
            {
                _isFallen = PlayerPrefs.GetInt("TreeIsFallen") == 1;
            }

            // The saved flag overrides the Inspector value only when the key exists.
            if (_isFallen)
            {
                transform.localEulerAngles = _fallenRotation;
            }
        }

        public override void Start()
        {
            base.Start();

            // This runs after Awake, so a tree restored as fallen records the fallen rotation as
            // its start. DisableInteractionAndReset then leaves it lying down.
            _startRotation = transform.localEulerAngles;

            foreach (GameObject item in _tutorialObjects)
            {
                item.SetActive(_isFallen);
            }
        }

        public override void SaveState()
        {
            base.SaveState();

            PlayerPrefs.SetInt("TreeIsFallen", 1);
        }

        public override void Disable()
        {
            base.Disable();
            _isFallen = true;
            transform.localEulerAngles = _fallenRotation;
        }

        public override void DisableInteractionAndReset()
        {
            base.DisableInteractionAndReset();
            transform.localEulerAngles = _startRotation;
        }

        public override void ClickInteractiveObject()
        {
            _soundInteractive.Play(transform);

            // A tree that has already fallen only re-applies its rotation and hides the UI
            // helpers. Progress is not advanced again.
            if (_isFallen)
            {
                transform.localEulerAngles = _fallenRotation;
                DisableUiHelpers();
                return;
            }

            base.ClickInteractiveObject();
                
            // For example, a base click that leaves Progress at 0.6 keeps the tree standing, and
            // one that reaches 1.0 marks it fallen.
            _isFallen = Progress >= 1f;

            if (_isFallen)
            {
                Sound.TreeFall.Play(transform);
                SaveState();
            }

            foreach (GameObject item in _tutorialObjects)
            {
                item.SetActive(_isFallen);
            }
        }
    }
}
