/*
 * Clicks are counted in _clicks, and only DisableInteractionAndReset sets the count back to zero.
 * Progress is derived from it. The base events fire on the click that brings Progress to 1 and on
 * every click after that, because the count keeps growing.
 */
using DRARITEC.Audio;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// Needs several clicks: each click adds to Progress, and the object counts as interacted only when
    /// Progress reaches 1. The UI helpers (tap hints) are shown until then.
    /// </summary>
    public class UserInputClickWithProgressInteractiveObject : UserInputClickInteractiveObject
    {
        [SerializeField]
        protected Sound _soundInteractive = Sound.None;

        [SerializeField]
        private int _clicksToComplete = 3;

        [SerializeField]
        private GameObject[] _uiHelpers = new GameObject[0];

        private int _clicks;

        public float Progress
        {
            // Example: with 3 clicks to complete, 1 click gives 0.33 and 3 or more give 1. A
            // _clicksToComplete of zero or less counts as done.
            get { return _clicksToComplete > 0 ? Mathf.Clamp01((float) _clicks / _clicksToComplete) : 1f; }
        }

        public override void Start()
        {
            base.Start();
            // Helpers are hidden from the start only when _clicksToComplete is zero or less.
            SetUiHelpers(Progress < 1f);
        }

        public virtual void SaveState()
        {
        }

        public override void Disable()
        {
            base.Disable();
            DisableUiHelpers();
        }

        public virtual void DisableInteractionAndReset()
        {
            DisableInteraction();
            // Resetting does not show the helpers again.
            _clicks = 0;
        }

        public override void ClickInteractiveObject()
        {
            _clicks++;
            if (Progress < 1f)
                return;

            DisableUiHelpers();
            base.ClickInteractiveObject();
        }

        protected void DisableUiHelpers()
        {
            SetUiHelpers(false);
        }

        private void SetUiHelpers(bool shown)
        {
            foreach (var helper in _uiHelpers)
            {
                helper.SetActive(shown);
            }
        }
    }
}
