/*
 * Converts between horizontal and vertical field of view, in degrees, through tan(h/2) = tan(v/2)
 * * aspect, where aspect is width over height. Example: a vertical 60 at aspect 16/9 gives
 * atan(tan 30° * 1.778) * 2 ≈ 91.5° horizontal. The Camera overload feeds in fieldOfView, which
 * Unity stores as the vertical angle.
 */
using UnityEngine;

namespace TabTale {
	/// <summary>Aggregates utility methods for handling Cameras in the scene.</summary>
	public static class CameraExtensions
    {
		/// <summary>Gets the vertical field of view of a specific camera;</summary>
        public static float GetVerticalFoV(float horizontalFoV, float aspectRatio)
        {
            return Mathf.Atan(Mathf.Tan(horizontalFoV / 2 * Mathf.Deg2Rad) / aspectRatio) * 2 * Mathf.Rad2Deg;
        }

		/// <summary>Gets the horizontal field of view of a specific camera;</summary>
		public static float GetHorizontalFoV(float verticalFoV, float aspectRatio)
        {
            return Mathf.Atan(Mathf.Tan(verticalFoV / 2 * Mathf.Deg2Rad) * aspectRatio) * 2 * Mathf.Rad2Deg;
        }

		/// <summary>Gets the horizontal field of view of the current camera;</summary>
		public static float GetHorizontalFoV(this Camera _this)
        {
            return GetHorizontalFoV(_this.fieldOfView, _this.aspect);
        }
    }
}
