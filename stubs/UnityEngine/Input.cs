// Stands in for Unity 4's Input: one touch and key presses fed by the player and the tests, a frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, Menu = 319,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Queue<KeyValuePair<TouchPhase, Vector2>> _touchQueue = new Queue<KeyValuePair<TouchPhase, Vector2>>();
        private static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _held = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        private static Touch? _touch;
        private static Vector3 _mouse;

        /// <summary>Feeds touch 0; each call becomes one frame's state (queued, applied at the start of the next frames).</summary>
        public static void SetTouch(TouchPhase phase, Vector2 position) { _touchQueue.Enqueue(new KeyValuePair<TouchPhase, Vector2>(phase, position)); }
        /// <summary>The key goes down in the next frame and up in the one after.</summary>
        public static void PressKey(KeyCode key) { _pressed.Add(key); }

        internal static void Reset()
        {
            _touchQueue.Clear(); _pressed.Clear(); _down.Clear(); _held.Clear(); _up.Clear();
            _touch = null; _mouse = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            _up.Clear(); _up.UnionWith(_held); _held.Clear();
            _down.Clear(); _down.UnionWith(_pressed); _held.UnionWith(_pressed); _pressed.Clear();

            if (_touchQueue.Count > 0)
            {
                var next = _touchQueue.Dequeue();
                _touch = new Touch { phase = next.Key, position = next.Value };
                _mouse = next.Value;
            }
            else if (_touch.HasValue)
            {
                var t = _touch.Value;
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) _touch = null;
                else { t.phase = TouchPhase.Stationary; _touch = t; }
            }
        }

        internal static void EndFrame() { }

        public static int touchCount { get { return _touch.HasValue ? 1 : 0; } }
        public static Touch[] touches { get { return _touch.HasValue ? new[] { _touch.Value } : new Touch[0]; } }
        public static Touch GetTouch(int index)
        {
            if (index != 0 || !_touch.HasValue) throw new System.IndexOutOfRangeException("Index out of bounds.");
            return _touch.Value;
        }
        /// <summary>As on a phone: where touch 0 was last.</summary>
        public static Vector3 mousePosition { get { return _mouse; } }

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
    }
}
