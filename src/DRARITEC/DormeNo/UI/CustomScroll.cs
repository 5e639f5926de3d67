/*
 * ScrollRect that moves the content by the raw pointer delta on each drag, skipping the base
 * class's drag handling.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DRARITEC.DormeNo.UI
{
	public class CustomScroll : ScrollRect
	{
		public override void OnBeginDrag(PointerEventData eventData) {
			_dragStartPosition = eventData.position;
		}

		public override void OnDrag(PointerEventData eventData) {
			content.position += new Vector3(eventData.delta.x, eventData.delta.y);
		}

		Vector2 _dragStartPosition;
	}
}
