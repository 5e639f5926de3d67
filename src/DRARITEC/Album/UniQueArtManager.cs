using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.Album
{
    // A picture that opens enlarged over the album (at Position, grown to Scale) and closes on a click.
    public class UniQueArtManager : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private float _scale = 1f;
        [SerializeField] private Vector2 _position;

        public float Scale { get { return _scale; } }

        public Vector2 Position { get { return _position; } }

        public event Action OnClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (OnClick != null) OnClick();
        }
    }
}
