/*
 * Renders a disabled clone of a camera into a screen-sized render texture, refreshed only when
 * Capture is called and read through Texture.
 */
using UnityEngine;

namespace TabTale
{
	public class CaptureCamera
	{
		private Camera _camera;
		private RenderTexture _texture;

		public CaptureCamera( Camera original )
		{
			_camera = CameraUtils.CloneCamera(original);
			// Disabled so the clone draws only on the explicit Render call in Capture, not every
			// frame.
			_camera.enabled = false;
			_texture = new RenderTexture(Screen.width, Screen.height, 24);
			_camera.targetTexture = _texture;
		}

		public CaptureCamera() : this(Camera.main)
		{
		}

		public Texture Texture
		{
			get
			{
				return _texture;
			}
		}

		public void Capture()
		{
			_camera.Render();
		}
	}
}
