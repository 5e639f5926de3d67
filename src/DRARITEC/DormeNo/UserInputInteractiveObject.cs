using System;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// A scene object the player acts on. Enable and Disable show or hide its children (the object itself
    /// stays findable); the interaction flag gates the player's input. A drag object dropped onto it is
    /// reported by the dragged object's Dropped event.
    /// </summary>
    public class UserInputInteractiveObject : SceneObject, IDropHandler
    {
        [SerializeField]
        private SceneInteractiveObjects _interactiveObjectId;

        [SerializeField]
        private bool _isInteractable = true;

        // Filled from the delegate a step hands over (drag count or hold time).
        [SerializeField]
        private Image _progressImage;

        private Func<float> _progress;

        public SceneInteractiveObjects InteractiveObjectId
        {
            get { return _interactiveObjectId; }
        }

        protected bool IsInteractable
        {
            get { return _isInteractable; }
        }

        public virtual void Start()
        {
        }

        public virtual void Enable()
        {
            SetShown(true);
        }

        public virtual void Disable()
        {
            SetShown(false);
        }

        public void EnableInteraction()
        {
            _isInteractable = true;
        }

        public void DisableInteraction()
        {
            _isInteractable = false;
        }

        public void SetProgressDelegate(Func<float> progress)
        {
            _progress = progress;
        }

        private void SetShown(bool shown)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(shown);
            }
        }

        // The delegate is polled every frame, so a step can complete while the press is still held.
        private void Update()
        {
            if (_progress == null)
                return;

            var progress = _progress();
            if (_progressImage != null)
            {
                _progressImage.fillAmount = progress;
            }
        }

        public void OnDrop(PointerEventData eventData)
        {
            var dragged = eventData.pointerDrag != null ? eventData.pointerDrag.GetComponent<UserInputDragInteractiveObject>() : null;
            if (dragged != null && dragged != this)
            {
                dragged.DropOn(this);
            }
        }
    }
}
