/*
 * OnPointerClick forwards to ClickInteractiveObject only while interaction is on. That method
 * raises Interacted and then Clicked, and subclasses override it to change when those events fire.
 */
using System;
using UnityEngine.EventSystems;

namespace DRARITEC.DormeNo
{
    /// <summary>
    /// Reports the player's clicks (taps) while interaction is on.
    /// </summary>
    public class UserInputClickInteractiveObject : UserInputInteractiveObject, IPointerClickHandler
    {
        public event Action Interacted;

        public event Action<UserInputClickInteractiveObject> Clicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable)
            {
                ClickInteractiveObject();
            }
        }

        /// <summary>
        /// Calling this directly skips the interaction check.
        /// </summary>
        public virtual void ClickInteractiveObject()
        {
            if (Interacted != null)
                Interacted();

            if (Clicked != null)
                Clicked(this);
        }
    }
}
