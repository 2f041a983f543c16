// Stand-in for UnityEngine (engine components): Input fed by the host (mouse, touches, keys); per-frame edges from Time.frameCount.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // What the host sets applies from the next frame on (Time.frameCount + 1), the way Unity samples input
        // once at the start of a frame; each entry is (first frame, value).
        private class Track<T>
        {
            private readonly List<KeyValuePair<int, T>> m_Entries = new List<KeyValuePair<int, T>>();
            private readonly T m_Initial;
            private int m_LastFrame;

            public Track(T initial) { m_Initial = initial; }

            // The clock going back (the host reset the engine) forgets everything.
            private void Sync()
            {
                if (Time.frameCount < m_LastFrame) m_Entries.Clear();
                m_LastFrame = Time.frameCount;
            }

            public void Set(T value)
            {
                Sync();
                int from = Time.frameCount + 1;
                m_Entries.RemoveAll(e => e.Key >= from);
                m_Entries.Add(new KeyValuePair<int, T>(from, value));
                while (m_Entries.Count > 1 && m_Entries[1].Key <= Time.frameCount - 1) m_Entries.RemoveAt(0);
            }

            public T At(int frame)
            {
                Sync();
                T v = m_Initial;
                foreach (var e in m_Entries)
                {
                    if (e.Key <= frame) v = e.Value;
                }
                return v;
            }

            public T Now { get { return At(Time.frameCount); } }
            public T Before { get { return At(Time.frameCount - 1); } }
        }

        private static readonly Track<Vector3> s_MousePosition = new Track<Vector3>(Vector3.zero);
        private static readonly Track<bool> s_MouseDown = new Track<bool>(false);
        private static readonly Track<Vector2> s_MouseScroll = new Track<Vector2>(Vector2.zero);
        private static readonly Track<Touch[]> s_Touches = new Track<Touch[]>(new Touch[0]);
        private static readonly Dictionary<KeyCode, Track<bool>> s_Keys = new Dictionary<KeyCode, Track<bool>>();

        // Host hook (not Unity API): the pointer position in screen pixels and whether the left button is held.
        public static void SetMouse(Vector3 position, bool buttonDown)
        {
            s_MousePosition.Set(position);
            s_MouseDown.Set(buttonDown);
        }

        // Host hook (not Unity API): the mouse wheel's turn in this frame (the host sets it back to zero after a frame).
        public static void SetMouseScroll(Vector2 delta)
        {
            s_MouseScroll.Set(delta);
        }

        // Host hook (not Unity API): the touches on the screen, with the phases the host gives them.
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches.Set(touches == null ? new Touch[0] : (Touch[])touches.Clone());
        }

        // Host hook (not Unity API): whether a key is held (e.g. KeyCode.Escape for the Android back key).
        public static void SetKey(KeyCode key, bool down)
        {
            Key(key).Set(down);
        }

        private static Track<bool> Key(KeyCode key)
        {
            Track<bool> t;
            if (!s_Keys.TryGetValue(key, out t))
            {
                t = new Track<bool>(false);
                s_Keys[key] = t;
            }
            return t;
        }

        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported { get { return true; } }
        public static bool mousePresent { get { return true; } }

        public static Vector3 mousePosition { get { return s_MousePosition.Now; } }

        public static Vector2 mouseScrollDelta { get { return s_MouseScroll.Now; } }

        // Only the left button (0) is fed by the host.
        public static bool GetMouseButton(int button) { return button == 0 && s_MouseDown.Now; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_MouseDown.Now && !s_MouseDown.Before; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !s_MouseDown.Now && s_MouseDown.Before; }

        // With multi-touch off only the first touch is reported, as on a device.
        public static Touch[] touches
        {
            get
            {
                Touch[] all = s_Touches.Now;
                return multiTouchEnabled || all.Length <= 1 ? (Touch[])all.Clone() : new[] { all[0] };
            }
        }

        public static int touchCount { get { return multiTouchEnabled ? s_Touches.Now.Length : Math.Min(1, s_Touches.Now.Length); } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount) throw new ArgumentException("Index out of bounds.");
            return s_Touches.Now[index];
        }

        public static bool GetKey(KeyCode key) { return Key(key).Now; }
        public static bool GetKeyDown(KeyCode key) { return Key(key).Now && !Key(key).Before; }
        public static bool GetKeyUp(KeyCode key) { return !Key(key).Now && Key(key).Before; }
    }
}
