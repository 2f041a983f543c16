/*
 * Wraps a camera that Awake disables; Enabled switches it on or off and LookAt turns the object
 * toward a tile's transform.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
	[RequireComponent(typeof(Camera))]
    public class TourCamera : MonoBehaviour
    {
        public TourCamera()
        {
        }
        
        private Camera _camera;
        
        private void Awake()
        {
            _camera = GetComponent<Camera>();
            _camera.enabled = false;
        }

        public bool Enabled
        {
            get { return _camera.enabled; }
            set { _camera.enabled = value; }
        }
        
        public void LookAt(TileView tile)
        {
            transform.LookAt(tile.transform);
        }
        
    }
}
