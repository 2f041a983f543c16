/*
 * Creates a fresh instance of a prefab under this object each time the object is enabled and
 * destroys it on disable, so the child exists only while this object is active and always starts
 * from the prefab's state.
 */
using UnityEngine;


public class CreateChildOnActive : MonoBehaviour
{
	//reference to the container prefab
	public GameObject childPrefab;
	
	// a private reference to the container instance
	private GameObject child;

	/// <summary>
	/// Does nothing when no prefab is assigned, so disabling later finds no child and also does
	/// nothing.
	/// </summary>
	void OnEnable ()
	{
		// In OnEnable, instantiate the container prefab and get a reference to the instance
		if (null != childPrefab) {
			child = Instantiate (childPrefab);
			if (null != child) {
				// Parent it to this object
				child.transform.parent = transform;
				// Resets scale, position and rotation after parenting so the instance sits exactly
				// on this object's origin, whatever transform the prefab carries.
				child.transform.localScale = Vector3.one;
				child.transform.localPosition = Vector3.zero;
				child.transform.localEulerAngles = Vector2.zero;

                // The true argument also reaches inactive children, so every part of the instance
                // renders on this object's layer and is seen by the same cameras.
                foreach (Transform ch in child.GetComponentsInChildren<Transform>(true))
                {
                    ch.gameObject.layer = gameObject.layer;
                }
            }
		}
	}
	
	void OnDisable ()
	{
		// In OnDisable, destroy the instance
		if (null != child) {
			Destroy (child);
			// Clearing the reference keeps a later disable from destroying an object twice.
			child = null;
		}
	}
}
