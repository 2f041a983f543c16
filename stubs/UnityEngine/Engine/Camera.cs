// Stand-in for UnityEngine (engine components): Camera with real perspective/orthographic projection maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        private static Camera s_Main;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        private float m_Aspect = -1f;

        // The first enabled camera tagged "MainCamera" in the active scene objects.
        public static Camera main
        {
            get
            {
                if (IsMain(s_Main))
                {
                    return s_Main;
                }
                s_Main = null;
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (IsMain(c))
                    {
                        s_Main = c;
                        break;
                    }
                }
                return s_Main;
            }
        }

        private static bool IsMain(Camera c)
        {
            return c != null && c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera");
        }

        // Enabled cameras on active objects, lowest depth first.
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (c != null && c.isActiveAndEnabled)
                    {
                        list.Add(c);
                    }
                }
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        /// <summary>
        /// The rectangle always covers the whole target from the origin, because this camera has no
        /// viewport rect; in Unity pixelRect is the camera's normalized rect scaled to the target,
        /// so a camera drawing to part of the screen gets a smaller one.
        /// </summary>
        public Rect pixelRect { get { return new Rect(0f, 0f, pixelWidth, pixelHeight); } }

        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { m_Aspect = value; }
        }

        // No renderer behind the stand-in: rendering draws nothing.
        public void Render() { }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                {
                    float h = orthographicSize, w = orthographicSize * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        // View matrix in the OpenGL convention: the camera looks down -z.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
        }

        // Camera-local point (x right, y up, z forward) to viewport (0..1, z = depth) and back.
        private Vector3 LocalToViewport(Vector3 v)
        {
            Vector2 half = HalfExtents(v.z);
            return new Vector3(0.5f + 0.5f * v.x / half.x, 0.5f + 0.5f * v.y / half.y, v.z);
        }

        private Vector3 ViewportToLocal(Vector3 p)
        {
            Vector2 half = HalfExtents(p.z);
            return new Vector3((p.x * 2f - 1f) * half.x, (p.y * 2f - 1f) * half.y, p.z);
        }

        // Half the width and height of the view at the given depth.
        private Vector2 HalfExtents(float depth)
        {
            float hy = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
            return new Vector2(hy * aspect, hy);
        }

        private Vector3 WorldToLocal(Vector3 p) { return Quaternion.Inverse(transform.rotation) * (p - transform.position); }
        private Vector3 LocalToWorld(Vector3 v) { return transform.position + transform.rotation * v; }

        public Vector3 WorldToViewportPoint(Vector3 position) { return LocalToViewport(WorldToLocal(position)); }

        public Vector3 ViewportToWorldPoint(Vector3 position) { return LocalToWorld(ViewportToLocal(position)); }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z); }

        public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z); }

        // Rays start on the near plane; perspective rays leave the eye, orthographic ones go straight ahead.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        // Whether a corner or the centre of the box falls inside the view between the clip planes (for Renderer.isVisible).
        internal bool Sees(Bounds b)
        {
            for (int i = 0; i < 9; i++)
            {
                Vector3 e = b.extents;
                Vector3 p = i == 8 ? b.center : b.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                Vector3 v = WorldToViewportPoint(p);
                if (v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f && v.z >= nearClipPlane && v.z <= farClipPlane) return true;
            }
            return false;
        }
    }
}
