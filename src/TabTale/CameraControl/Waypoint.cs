/*
 * Marks a point on a rail; any Camera on the same object is switched off in Awake so it does not
 * render on its own.
 */
using UnityEngine;

namespace TabTale.CameraControl
{
    [AddComponentMenu("Camera/Waypoint")]
    public class Waypoint : MonoBehaviour
	{
        public Vector3 Position { get { return transform.position; } }

        void Awake()
        {
            var camera = GetComponent<Camera>();
            if (camera != null)
            {
                camera.enabled = false;
            }
        }
	}
}
