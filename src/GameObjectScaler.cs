/*
 * Scales this object by how much the canvas has grown or shrunk from its reference resolution, on
 * each axis separately, and runs in the editor too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GameObjectScaler : MonoBehaviour {
	public CanvasScaler canvasScaler;

	/// <summary>
	/// Runs in LateUpdate so it reads the canvas size after the scaler has applied it this frame,
	/// and in other match modes the scale is left as it was.
	/// </summary>
	private void LateUpdate() 
	{
		if(null != canvasScaler)
		{
			if (canvasScaler.screenMatchMode == CanvasScaler.ScreenMatchMode.MatchWidthOrHeight)
			{
				RectTransform rt = (RectTransform)canvasScaler.transform;
				float width   = rt.sizeDelta.x;
				float height  = rt.sizeDelta.y;
				// Example: a 1366x768 canvas against a 1024x768 reference gives factors of about
				// 1.334 and 1, a non-uniform scale.
				float widthFactor  = width / canvasScaler.referenceResolution.x;
				float heightFactor = height / canvasScaler.referenceResolution.y;
				gameObject.transform.localScale = new Vector3(widthFactor, heightFactor, 1);
			}
		}
	}
}
