/*
 * Scales this object on Awake to the area an orthographic camera sees, so an object one unit
 * across at scale one fills the view.
 */
using UnityEngine;

public class FitToCamera : MonoBehaviour
{
    [SerializeField] Camera orthoCamera;


    void Awake()
    {
        // Example: an orthographic size of 5 and a 16:9 aspect give height 10 and width about
        // 17.78.
        float height = 2f * orthoCamera.orthographicSize;
        transform.localScale = new Vector3(orthoCamera.aspect * height, height, 1f);
    }
}
