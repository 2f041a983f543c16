/*
 * Debug on-screen buttons shown only when DebugCharacter is set: they attach the hat prefab's
 * skinned meshes to this avatar, remove attached pieces oldest first, and drive the Animator's
 * Wave trigger and Walk bool. Attaching creates a new object per skinned mesh under the avatar and
 * rebinds its bones to the avatar's own transforms with matching names, so the piece deforms with
 * the avatar's skeleton.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarController : MonoBehaviour
{
    public GameObject hatPrefab;

    private Animator animator;
	public bool DebugCharacter; // for manually adding hat and animating
    private List<GameObject> accessoriesList = new List<GameObject>();
 
    // Use this for initialization
    void Start()
    {
       animator = gameObject.GetComponent<Animator>();
    }
 
    void OnGUI()
    {
	if (DebugCharacter) {

	    if (GUI.Button(new Rect(10, 10, 150, 50), "Add a Hat"))
	    {
			// The temporary instance only supplies renderers, meshes, materials and bone names;
			// the copies made from it outlive it.
			GameObject thisHat = Instantiate(hatPrefab);
			List<GameObject> attached = AddItem(thisHat, gameObject);
			if (attached != null && attached.Count > 0) {
				accessoriesList.AddRange(attached);
			}
			Destroy(thisHat); // only need one instance to parent everything, so kill this one since we instantiate the prefab
	    }
 
 		// add a remove button for whatever accessories we have (just a hat now, will be more later)
	    if (accessoriesList.Count > 0 && GUI.Button(new Rect(10, 70, 150, 50), "Remove a Hat"))
	    {
	    	// Only one hat to remove right now
	    	GameObject thisAccessory = accessoriesList[0]; // remove them in the order they were put on
	    	// Each attached mesh object is its own entry, so a hat with two skinned meshes needs
	    	// two presses to remove fully.
	    	accessoriesList.Remove(thisAccessory); // clear out that element
	    	Destroy(thisAccessory); // bye bye!
	    }
	    if (GUI.Button(new Rect(10, 130, 150, 50), "Wave"))
	    {
			animator.SetTrigger("Wave");
	    }
	    // The button offers the opposite of the current Walk state.
	    if (animator.GetBool("Walk"))
	    {
		if (GUI.Button(new Rect(10, 190, 150, 50), "Idle"))
		{
			animator.SetBool("Walk", false);
		}
	    }
	    else
	    {
		if (GUI.Button(new Rect(10, 190, 150, 50), "Walk"))
		{
		    animator.SetBool("Walk", true);
		}
	    }
	}
    }
 
    /// <summary>
    /// Returns one new object per SkinnedMeshRenderer found on bonedObj or its children, or an
    /// empty list when there are none.
    /// </summary>
    public List<GameObject> AddItem(GameObject bonedObj, GameObject rootObj)
    {
	SkinnedMeshRenderer[] smr = bonedObj.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

	List<GameObject> outputObj = new List<GameObject>();

	foreach (SkinnedMeshRenderer thisRenderer in smr)
	{
		outputObj.Add(ProcessBonedObject(thisRenderer, rootObj)); // do ya thing and attach it
	}
	    
	return outputObj;
    }

   private GameObject ProcessBonedObject(SkinnedMeshRenderer thisRenderer, GameObject rootObj) {
 		// create a new gameobject
		GameObject newObj = new GameObject(thisRenderer.gameObject.name);
		// Passing true keeps the new object's world position as it is rather than its local one.
		newObj.transform.SetParent(rootObj.transform, true);
		newObj.layer = rootObj.layer; // assumes everything is in one layer and not multiple layers
		SkinnedMeshRenderer r = newObj.AddComponent<SkinnedMeshRenderer>();

                // Bones are matched by name only; a bone with no same-named transform under
                // rootObj becomes a null entry.
                Transform[] newBones = new Transform[thisRenderer.bones.Length];
                for (var i = 0; i < thisRenderer.bones.Length; ++i)
                {
                    GameObject bone = thisRenderer.bones[i].gameObject;
                    newBones[i] = FindChildByName(bone.name, rootObj.transform);
                }
                r.bones = newBones;

		// The mesh asset is shared with the source renderer, not copied.
		r.sharedMesh = thisRenderer.sharedMesh;  
		r.materials = thisRenderer.materials;
		return newObj;
	}
	    
	// search by bone name
	Transform FindChildByName(string thisName, Transform thisTransform) {
		// Depth-first search that checks the given transform before its children; with duplicate
		// names the first match in child order wins.
		if (thisTransform.name == thisName) {
			return thisTransform.transform;
		}
		Transform result;
		foreach (Transform childT in thisTransform) {
			result = FindChildByName(thisName, childT);
			if (result) {
				return result;
			}
		}   
		return null;

	}
}
