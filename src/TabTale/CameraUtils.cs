/*
 * Builds a new GameObject with a Camera that copies the original's parent, world placement, local
 * scale and a fixed set of camera settings, and returns that Camera.
 */
using UnityEngine;

namespace TabTale
{
    public static class CameraUtils
    {
        // A new camera on a new object, placed like the original and with its settings.
        public static Camera CloneCamera(Camera original)
        {
            GameObject go = new GameObject(original.name + " (Clone)");
            // The parent is set first so that the world position and rotation assigned next stay
            // as given, and the copied local scale is measured against the same parent.
            go.transform.SetParent(original.transform.parent, false);
            go.transform.position = original.transform.position;
            go.transform.rotation = original.transform.rotation;
            go.transform.localScale = original.transform.localScale;

            // Any Camera setting not copied below keeps the new component's default.
            Camera camera = go.AddComponent<Camera>();
            camera.fieldOfView = original.fieldOfView;
            camera.orthographic = original.orthographic;
            camera.orthographicSize = original.orthographicSize;
            camera.nearClipPlane = original.nearClipPlane;
            camera.farClipPlane = original.farClipPlane;
            camera.backgroundColor = original.backgroundColor;
            camera.clearFlags = original.clearFlags;
            camera.cullingMask = original.cullingMask;
            camera.depth = original.depth;
            // Both cameras then hold the same texture reference, so when it is set they draw into
            // one texture.
            camera.targetTexture = original.targetTexture;
            camera.enabled = original.enabled;
            return camera;
        }
    }
}
