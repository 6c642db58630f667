/*
 * Moves parts of one rig onto another: CopyComponent clones a component's public fields onto a
 * component of the same type on another object, adding one if absent, and CopyWeapon reparents
 * named weapon markers onto a bone found by a depth-first name search.
 */
using UnityEngine;
using System.Reflection;

public class PlayerRigCopyScript : MonoBehaviour
{


    public GameObject sourceOldPlayerModel;
    public GameObject destinationNewPlayerModel;

	public void CopyComponent(Component oldComponent, GameObject newGameObject) {
		Component comp = newGameObject.GetComponent (oldComponent.GetType ());
        if (comp == null)
        { //Add a new component in case the game object doesn't have one
			comp = newGameObject.AddComponent(oldComponent.GetType());
		}
		// Only public fields are copied, not properties, which is why a Transform's pose is set
		// explicitly below.
		FieldInfo[] infos = oldComponent.GetType().GetFields();
		foreach (FieldInfo info in infos) {
			info.SetValue(comp, info.GetValue(oldComponent));
		}
		if(oldComponent as Transform) { //patch for transforms (don't get copied overwise)
			(comp as Transform).position = (oldComponent as Transform).position;
			(comp as Transform).rotation = (oldComponent as Transform).rotation; 
		}
	}

    private void CopyWeapon(Transform src, Transform dst, string weaponKey, string boneName)
    {
        // Names are built from the key, so "rifle" looks for "rifle_bulletSource",
        // "rifle_bulletSourceZoom" and "rifle_aiming".
        Transform bulletSource = FindRecursively(src, weaponKey + "_bulletSource");
        Transform bulletSourceZoom = FindRecursively(src, weaponKey + "_bulletSourceZoom");

        Transform hand_r = FindRecursively(dst, boneName);

        Transform aiming = FindRecursively(src, weaponKey + "_aiming");

        // Assigning parent keeps the markers' world pose; the aiming marker is optional.
        bulletSource.parent = hand_r;
        bulletSourceZoom.parent = hand_r;
        if (aiming != null)
            aiming.parent = hand_r;
    }

    private Transform FindRecursively(Transform parent, string searchedName)
    {
        // Depth-first in child order; the parent itself is never compared, and the first match
        // wins.
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform node = parent.GetChild(i);
            if (node.name == searchedName)
            {
                return node;
            }
            Transform result = FindRecursively(node, searchedName);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }
}
