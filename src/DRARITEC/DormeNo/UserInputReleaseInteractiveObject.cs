using System;
using UnityEngine.EventSystems;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// Reports when the player presses on the object and when the finger is lifted again.
    /// </summary>
    public class UserInputReleaseInteractiveObject : UserInputInteractiveObject, IPointerDownHandler, IPointerUpHandler
    {
        public event Action<UserInputReleaseInteractiveObject> Pressed;
        public event Action<UserInputReleaseInteractiveObject> Released;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable && Pressed != null)
                Pressed(this);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (Released != null)
                Released(this);
        }
    }
}
