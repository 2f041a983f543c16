/*
 * Turns multi-touch input off every frame, so any other code that turns it back on is overridden
 * by the next frame.
 */
using UnityEngine;

public class DisableMultiTouch : MonoBehaviour
{
	
	// Update is called once per frame
	void Update ()
    {
		Input.multiTouchEnabled = false;
	
	}
}
