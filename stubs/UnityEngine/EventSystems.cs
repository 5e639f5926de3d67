// Stand-in for UnityEngine.EventSystems (EventSystem, pointer events, handler interfaces, ExecuteEvents): Unity itself can't
// be had here. PointerInput (stand-in only) is how the player and tests point at named objects instead of a screen.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem _current;
        public static EventSystem current
        {
            get { return _current ? _current : FindObjectsOfType<EventSystem>().FirstOrDefault(e => e.enabled); }
            set { _current = value; }
        }

        // No screen to hit-test here: what lies under the pointer is the object PointerInput points at, with the
        // UI graphics it sits on (its parents that draw something), topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var over = eventData.pointerCurrentRaycast.gameObject ?? PointerInput.Over;
            if (over == null) return;
            for (var t = over.transform; t != null; t = t.parent)
                if (t.gameObject == over || t.GetComponent<UI.Graphic>() != null)
                    raycastResults.Add(new RaycastResult { gameObject = t.gameObject });
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped in this stub, unlike Unity's BaseEventData, which
        /// keeps it to reach the selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        static PointerEventData P(BaseEventData d) => (PointerEventData)d;
        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter(P(d));
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit(P(d));
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown(P(d));
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp(P(d));
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick(P(d));
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag(P(d));
        public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag(P(d));
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag(P(d));
        public static readonly EventFunction<IDropHandler> dropHandler = (h, d) => h.OnDrop(P(d));

        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler =>
            target == null || !target.activeInHierarchy ? new List<T>()
                : target.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();

        public static bool CanHandle<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            // An exception thrown by a handler escapes from this stub's Execute and stops the
            // remaining handlers, unlike Unity, which catches each handler's exception, logs it
            // with Debug.LogException and goes on to the next handler.
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root ? root.transform : null; t != null; t = t.parent)
                if (CanHandle<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var go = GetEventHandler<T>(root);
            if (go != null) Execute(go, eventData, callbackFunction);
            return go;
        }
    }

    // Stand-in only: one finger (touch 0, also seen as mouse button 0 through Input) pressed on, moved over and released on
    // named objects, raising the handler interfaces in the order Unity's input module does.
    public static class PointerInput
    {
        static PointerEventData _data;
        static bool _lifted;
        // The object under the finger; after a release it stays until the next frame has run, as the touch does in Input.
        public static GameObject Over { get; private set; }

        static PointerInput()
        {
            Engine.Update += () => { if (_lifted) Over = null; _lifted = false; };
            Engine.Reset += () => { _data = null; Over = null; };
        }

        public static Vector2 ScreenPosition(GameObject go)
        {
            var p = go.transform.position;
            return new Vector2(p.x, p.y);
        }

        static void Hover(PointerEventData data, GameObject go)
        {
            var now = new List<GameObject>();
            for (var t = go ? go.transform : null; t != null; t = t.parent) now.Add(t.gameObject);
            foreach (var old in data.hovered.Where(o => !now.Contains(o)).ToList())
            {
                ExecuteEvents.Execute(old, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Remove(old);
            }
            for (int i = now.Count - 1; i >= 0; i--)
                if (!data.hovered.Contains(now[i]))
                {
                    ExecuteEvents.Execute(now[i], data, ExecuteEvents.pointerEnterHandler);
                    data.hovered.Add(now[i]);
                }
            Over = go;
        }

        public static void Press(GameObject go) => Press(go, ScreenPosition(go));
        public static void Press(GameObject go, Vector2 position)
        {
            if (_data != null) Release(Over, _data.position);
            _lifted = false;
            var d = _data = new PointerEventData(EventSystem.current)
            {
                position = position, pressPosition = position, eligibleForClick = true, pointerCurrentRaycast = new RaycastResult { gameObject = go }
            };
            Input.SetPointer(position, TouchPhase.Began);
            Hover(d, go);
            d.pointerPress = ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
        }

        public static void Move(GameObject over, Vector2 position)
        {
            var d = _data;
            if (d == null) return;
            d.delta = position - d.position;
            d.position = position;
            d.pointerCurrentRaycast = new RaycastResult { gameObject = over };
            Input.SetPointer(position, TouchPhase.Moved);
            Hover(d, over);
            if (d.pointerDrag == null) return;
            if (!d.dragging)
            {
                ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.beginDragHandler);
                d.dragging = true;
            }
            if (d.pointerPress != d.pointerDrag)
            {
                ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
                d.eligibleForClick = false;
                d.pointerPress = null;
            }
            ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
        }

        // True when a click handler took the click (a disabled Button takes it and does nothing).
        public static bool Release(GameObject go) => Release(go, _data != null ? _data.position : ScreenPosition(go));
        public static bool Release(GameObject go, Vector2 position)
        {
            var d = _data;
            if (d == null) return false;
            _data = null;
            d.delta = position - d.position;
            d.position = position;
            d.pointerCurrentRaycast = new RaycastResult { gameObject = go };
            Input.SetPointer(position, TouchPhase.Ended);
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            bool clicked = d.eligibleForClick && d.pointerPress != null && d.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(go)
                && ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerClickHandler);
            if (d.pointerDrag != null && d.dragging) ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.dropHandler);
            if (d.pointerDrag != null && d.dragging) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.endDragHandler);
            d.pointerPress = d.pointerDrag = null;
            d.dragging = false;
            Hover(d, null);
            Over = go;
            _lifted = true;
            return clicked;
        }

        public static bool Click(GameObject go)
        {
            Press(go);
            return Release(go);
        }

        public static void Drag(GameObject from, Vector2 delta, GameObject dropTarget = null)
        {
            var start = ScreenPosition(from);
            Press(from, start);
            Move(dropTarget ?? from, start + delta);
            Release(dropTarget ?? from, start + delta);
        }
    }
}
