/*
 * Drives a full-screen quad whose shader gets a centre and a scale through the _CenterScale
 * vector. Center finds the first camera that renders the target's layer and projects the target,
 * plus an optional world offset, to the screen. It then turns the pixel position into a 0 to 1
 * fraction of the screen before handing it to Set. Awake caches the quad's material, so Set and
 * Center only work after Awake has run.
 */
using UnityEngine;

// Quick and Dirty tutorial mask
namespace TabTale.CityBuilders
{
    public class TutorialMask : MonoBehaviour 
    {
        public GameObject quad;

        // this view can be awaken after some time, we need to account for these cases
        bool shouldShowAfterAwake   = false;


        /// <summary>
        /// Cached in Awake; every Set writes to it.
        /// </summary>
        Material material;
        void Awake()
        { 
            var renderer    = quad.GetComponent<Renderer>();
            material        = renderer.material;

            if (shouldShowAfterAwake)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        /////////////////////////////////////////////////////////////////////
        // PUBLIC METHODS
        public void Show()      
        {
            shouldShowAfterAwake   = true;
            gameObject.SetActive(true);
        }

        public void Hide()          
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Packs the centre into x and y and the scale into z and w of one shader vector.
        /// </summary>
        public void Set( Vector2 center, Vector2 scale)
        {
            Vector4 centerScale = new Vector4 (center.x, center.y, scale.x, scale.y);
            material.SetVector("_CenterScale", centerScale);
        }

        public void Center(GameObject obj, Vector3 scale)
        {
            Center(obj, scale, Vector3.zero);
        }

        public void Center(GameObject obj, Vector3 scale, Vector3 offset)
        {
            Camera objCamera = null;
            int objLayerMask = 1 << obj.layer;

            for (int i = 0; i < Camera.allCameras.Length; ++i)
            {
                var camera = Camera.allCameras[i];

                // Stops at the first camera whose culling mask includes the object's layer; with
                // none, Center does nothing.
                if ((camera.cullingMask & objLayerMask) == objLayerMask)
                {
                    objCamera = camera;
                    break;
                }
            }

            if (objCamera == null)
            {
                return;
            }

            var screenPosition = objCamera.WorldToScreenPoint(obj.transform.position + offset);
            // Example: a point at (540, 960) pixels on a 1080 by 1920 screen gives a centre of
            // (0.5, 0.5). The scale's z is dropped when it becomes a Vector2.
            Set(new Vector2(screenPosition.x / Screen.width, screenPosition.y / Screen.height),  scale);
        }
    }
}
