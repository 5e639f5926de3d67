// Stand-in for UnityEngine's Input, Touch, TouchPhase and KeyCode: Unity itself can't be had here.
// Nothing is read from a device: the player and tests drive it (SetKey, TapKey, SetPointer). A "down" or a touch
// phase set between frames is seen during the next frame and changes once that frame's Update has run.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27, Mouse0 = 323 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        static readonly List<Touch> _touches = new List<Touch>();

        static Input()
        {
            Engine.Update += EndFrame;
            Engine.Reset += () => { _held.Clear(); EndFrame(); _touches.Clear(); };
        }

        static void EndFrame()
        {
            _down.Clear();
            _touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < _touches.Count; i++)
                _touches[i] = new Touch { fingerId = _touches[i].fingerId, position = _touches[i].position, phase = TouchPhase.Stationary };
        }

        public static int touchCount => _touches.Count;
        public static Touch GetTouch(int index) => _touches[index];

        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);

        // The mouse is the first touch, as Unity simulates it on a phone.
        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        // Stand-in only: press (true) or release (false) a key.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && _held.Add(key)) _down.Add(key);
            if (!pressed) _held.Remove(key);
        }

        // Stand-in only: a key pressed and released within one frame.
        public static void TapKey(KeyCode key)
        {
            SetKey(key, true);
            SetKey(key, false);
        }

        // Stand-in only: finger 0 (and mouse button 0) goes down, moves or lifts at a screen position.
        public static void SetPointer(Vector2 position, TouchPhase phase)
        {
            int i = _touches.FindIndex(t => t.fingerId == 0);
            if (phase == TouchPhase.Moved && i >= 0 && _touches[i].phase == TouchPhase.Began) phase = TouchPhase.Began;
            var touch = new Touch { fingerId = 0, position = position, phase = phase };
            if (i < 0) _touches.Insert(0, touch); else _touches[i] = touch;
            mousePosition = new Vector3(position.x, position.y, 0f);
            if (phase == TouchPhase.Began) SetKey(KeyCode.Mouse0, true);
            if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) SetKey(KeyCode.Mouse0, false);
        }
    }
}
