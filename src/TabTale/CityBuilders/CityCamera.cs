/*
 * Wraps a required Camera, records its starting orthographic size and field of view in Awake, and
 * exposes Zoom as a multiplier of both.
 */
using UnityEngine;
using System;

namespace TabTale.CityBuilders{
	[RequireComponent (typeof(Camera))]
	public class CityCamera : MonoBehaviour {

		protected Camera _camera;

		public bool logCameraStatus;

		private float _originalOrthoSize;
		private float _originalFieldOfView;
		
		public Camera Camera{
			get{ return _camera; }
		}

		virtual public void Awake(){
			_camera = GetComponent<Camera>();
			_originalOrthoSize = _camera.orthographicSize;
			_originalFieldOfView = _camera.fieldOfView;
		}

		private void Update(){
			// When enabled, logs position, rotation, field of view and projection mode once every
			// 600 frames.
			if(logCameraStatus && Time.frameCount % 600 == 0){
				CoreLogger.LogDebug(
					LoggerModules.InputSystem, 
					String.Format(
						"Camera {0}: {1}; {2}; fov: {3}; ortho: {4}", 
						new object[]{name, transform.position, transform.rotation.eulerAngles,  _camera.fieldOfView, _camera.orthographic}
					)
				);
			}
		}	

		virtual public float Zoom{
			// The getter reads only the orthographic size, e.g. 10 against an original 5 gives 2.
			get{ return _camera.orthographicSize / _originalOrthoSize;  }
			set{ 
				// Scales both values from the Awake originals, so a zoom of 2 doubles each,
				// whichever projection is active.
				_camera.orthographicSize = _originalOrthoSize * value;
				_camera.fieldOfView = _originalFieldOfView * value;
			}
		}
	}
}
