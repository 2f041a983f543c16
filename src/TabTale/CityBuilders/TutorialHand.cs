/*
 * Moves a hand graphic so it points at a target object and keeps it bobbing. Point places the hand
 * at a 2D object's position. Point3D projects a world object, as seen by the camera that renders
 * its layer, into the space of the UI camera. Both then rotate the hand about z and push the
 * offset child back along local y. The first Point call also starts one endless ping-pong tween on
 * the hand, which OnDestroy removes; Show and Hide only toggle the object's active state.
 */
using UnityEngine;

// Quick and Dirty hand tween
namespace TabTale.CityBuilders
{
    public class TutorialHand : MonoBehaviour 
    {
        /// <summary>
        /// Child moved down by the requested distance, so the hand sits away from the target's
        /// centre while the root stays on it.
        /// </summary>
        public Transform offset;
        /// <summary>
        /// The tween moves this object's local position, not the root's, so bobbing and placement
        /// don't fight each other.
        /// </summary>
        public GameObject hand    ;

        // this view can be awaken after some time, we need to account for these cases
        bool shouldShowOnAwake   = false;
        /// <summary>
        /// Created by the first Point call and reused after that; removed in OnDestroy.
        /// </summary>
        GoTween tween;

        /// <summary>
        /// Starts hidden unless Show was already called before Awake ran.
        /// </summary>
        void Awake()
        {
            if (shouldShowOnAwake)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Stops the tween so the tween library does not keep driving a destroyed transform.
        /// </summary>
        void OnDestroy()
        {
            if (tween != null)
            {
                Go.removeTween(tween);
            }
        }

        /////////////////////////////////////////////////////////////////////
        // PUBLIC METHODS
        public void Show()      
        {
            shouldShowOnAwake   = true;
            gameObject.SetActive(true);
        }

        public void Hide()          
        {
            gameObject.SetActive(false);
        }

        public void Point( GameObject obj, float _offset = 0f, float angle = 0f)    
        {
            var thisPos = obj.transform.position;
            // Takes x and y from the target but keeps the hand's own depth.
            thisPos.z = gameObject.transform.position.z; 

            gameObject.transform.position = thisPos;
            gameObject.transform.eulerAngles = new Vector3(0, 0, angle);
            offset.localPosition = new Vector3(0, -_offset, offset.localPosition.z);

            // Only one tween per hand: later calls just move the root, and the bobbing keeps
            // running unchanged.
            if (tween == null)
            {
                // Loops forever (-1 iterations), moving the hand to 30 units down and back every
                // 1.2 seconds, and keeps running while time scale is zero.
                var config = new GoTweenConfig()
                    .setUpdateType( GoUpdateType.TimeScaleIndependentUpdate)
                    .setIterations(-1, GoLoopType.PingPong)
                    .localPosition(new Vector3(0, -30, 0));

                tween = Go.to(hand.transform, 1.2f, config);
            }
        }

        public void Point3D(GameObject obj, float _offset, float angle)
        {
            Camera objCamera = null;
            Camera uiCamera = Camera.main;
            int objLayerMask = 1 << obj.layer;
            int uiLayerMask = 1 << LayerMask.NameToLayer("UI");

            for (int i = 0; i < Camera.allCameras.Length; ++i)
            {
                var camera = Camera.allCameras[i];

                // The first camera that renders the object's layer is used; for the UI layer the
                // last match wins, starting from Camera.main.
                if ((camera.cullingMask & objLayerMask) == objLayerMask && objCamera == null)
                {
                    objCamera = camera;
                }

                if ((camera.cullingMask & uiLayerMask) == uiLayerMask)
                {
                    uiCamera = camera;
                }
            }

            // If no camera renders the object's layer, the hand is left where it was.
            if (objCamera == null || uiCamera == null)
            {
                return;
            }

            // World position to screen pixels through the object's camera, then back to a world
            // point through the UI camera.
            var screenPoint = objCamera.WorldToScreenPoint(obj.transform.position);
            var globalPoint = uiCamera.ScreenToWorldPoint(screenPoint);
            globalPoint.z = gameObject.transform.position.z;

            gameObject.transform.position = globalPoint;
            gameObject.transform.eulerAngles = new Vector3(0, 0, angle);
            offset.localPosition = new Vector3(0, -_offset, offset.localPosition.z);
        }
    }
}
