/*
 * Turns EventSystem pointer callbacks on this UI object into IGameUiInput events that carry screen
 * positions. A drag also passes the pointer's movement since the last update, and an event with no
 * subscribers is skipped.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.UserInput
{
    // A full-screen UI surface that turns the player's touches on it into press, drag and release.
    public class TouchGameInput : MonoBehaviour, IGameUiInput, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public event Action<Vector2> OnPressDown;
        public event Action<Vector2> OnPressUp;
        public event Action<Vector2, Vector2> OnDrag;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (OnPressDown != null) OnPressDown(eventData.position);
        }

        /// <summary>
        /// Implemented explicitly because the OnDrag event already uses that name in this class.
        /// </summary>
        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (OnDrag != null) OnDrag(eventData.delta, eventData.position);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (OnPressUp != null) OnPressUp(eventData.position);
        }
    }
}
