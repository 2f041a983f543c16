// Stand-in for UnityEngine (engine components): Gizmos and immediate-mode GUI; nothing is drawn, but the host can see what
// was (Gizmos.Drawn, GUI.ButtonsDrawn) and press a button (GUI.PressedByHost).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // Host hook (not Unity API): one line for each shape drawn, for the host to read and clear.
        public static readonly List<string> Drawn = new List<string>();

        private static void Draw(string shape, Vector3 at, object size) { Drawn.Add(shape + " " + at + " " + size + " " + color); }

        public static void DrawLine(Vector3 from, Vector3 to) { Draw("line", from, to); }
        public static void DrawCube(Vector3 center, Vector3 size) { Draw("cube", center, size); }
        public static void DrawWireCube(Vector3 center, Vector3 size) { Draw("wirecube", center, size); }
        public static void DrawSphere(Vector3 center, float radius) { Draw("sphere", center, radius); }
        public static void DrawWireSphere(Vector3 center, float radius) { Draw("wiresphere", center, radius); }
    }

    public static class GUI
    {
        // Host hook (not Unity API): the text of the button the player presses; the next Button drawn with it returns true once.
        public static string PressedByHost;

        // Host hook (not Unity API): the text of each button drawn, for the host to read and clear.
        public static readonly List<string> ButtonsDrawn = new List<string>();

        public static bool Button(Rect position, string text)
        {
            ButtonsDrawn.Add(text);
            if (text != PressedByHost) return false;
            PressedByHost = null;
            return true;
        }

        public static void Label(Rect position, string text) { }
        public static void Box(Rect position, string text) { }
    }
}
