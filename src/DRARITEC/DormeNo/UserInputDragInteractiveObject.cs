using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// Reports the player's drags: the start, every move (with its screen delta), the release and the drop
    /// onto another interactive object. With _followPointer set the object moves with the finger.
    /// </summary>
    public class UserInputDragInteractiveObject : UserInputInteractiveObject, IPointerDownHandler, IPointerUpHandler,
        IPointerExitHandler, IBeginDragHandler, IDragHandler
    {
        [SerializeField]
        private bool _followPointer;

        public event Action<UserInputDragInteractiveObject> DragStarted;
        public event Action<UserInputDragInteractiveObject, Vector2> Dragged;
        public event Action<UserInputInteractiveObject, UserInputInteractiveObject> Dropped;
        public event Action<UserInputDragInteractiveObject> Released;
        public event Action PointerExit;

        // Needed so the pointer-up of a press on this object comes back to it.
        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (Released != null)
                Released(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (PointerExit != null)
                PointerExit();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (IsInteractable && DragStarted != null)
                DragStarted(this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!IsInteractable)
                return;

            if (_followPointer)
            {
                transform.position += new Vector3(eventData.delta.x, eventData.delta.y, 0f);
            }

            if (Dragged != null)
                Dragged(this, eventData.delta);
        }

        public void DropOn(UserInputInteractiveObject target)
        {
            if (IsInteractable && Dropped != null)
                Dropped(this, target);
        }
    }
}
