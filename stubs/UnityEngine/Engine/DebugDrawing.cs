// Stand-in for UnityEngine (engine components): Gizmos and immediate-mode GUI; they draw nothing and no button is ever pressed.
using System;

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        public static bool Button(Rect position, string text) { return false; }
        public static void Label(Rect position, string text) { }
        public static void Box(Rect position, string text) { }
    }
}
