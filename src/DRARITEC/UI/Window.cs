/*
 * Base pop-up window: the appearing part is what Open, Show and Hide turn on and off, while the
 * GameObject itself lives on until InstantClose destroys it. Close hides the part, removes the
 * window from the injected UI controller and then notifies listeners. Subclasses can block the
 * active character's movement through the controller's opened interface.
 */
using System;
using DRARITEC.Model;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.UI
{
    // Base of every pop-up window: Open shows its appearing part; Close leaves the UI controller's
    // window stack before raising Closing and then Closed.
    public class Window : SceneObject
    {
        /// <summary>
        /// When unset, Open, Show and Hide change nothing, but Close still notifies.
        /// </summary>
        [SerializeField]
        protected GameObject _appearingPart;

        [Dependency]
        public BaseUiController UIController { get; set; }

        [Dependency]
        public GameModel GameModel { get; set; }

        public event Action Closing;

        public event Action<Window> Closed;

        public virtual void Start()
        {
        }

        public virtual void Open()
        {
            if (_appearingPart != null) _appearingPart.SetActive(true);
        }

        public virtual void Close()
        {
            Hide();
            // Taken off the stack first, so a Closing handler sees the remaining windows only.
            UIController.CloseWindow(this);
            // Closing carries no window, and its handlers run before those of Closed.
            if (Closing != null) Closing();
            if (Closed != null) Closed(this);
        }

        public void InstantClose()
        {
            // Skips Hide, the controller and both events.
            Destroy(gameObject);
        }

        public virtual void Show(bool isInvercedDirection = false)
        {
            // The direction flag is not used here; the same holds for Hide.
            if (_appearingPart != null) _appearingPart.SetActive(true);
        }

        public virtual void Hide()
        {
            Hide(false);
        }

        public void Hide(bool isInvercedDirection)
        {
            if (_appearingPart != null) _appearingPart.SetActive(false);
        }

        protected void BlockActiveCharacterMovements()
        {
            SetGameplayInputBlocked(true);
        }

        protected void UnblockActiveCharacterMovements()
        {
            SetGameplayInputBlocked(false);
        }

        private void SetGameplayInputBlocked(bool blocked)
        {
            // When the opened interface is null or not a BaseGameplayInterface, nothing is blocked
            // or unblocked.
            var gameplay = UIController.OpenedInterface as BaseGameplayInterface;
            if (gameplay != null) gameplay.IsInputBlocked = blocked;
        }
    }
}
