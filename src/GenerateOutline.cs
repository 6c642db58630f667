/*
 * Builds an outline copy of this skinned mesh at Start: the GameObject is cloned, given
 * outlineMaterial, made a child of the original, and stripped down to its Transform and
 * SkinnedMeshRenderer.
 */
using UnityEngine;

public class GenerateOutline : MonoBehaviour {

    public Material outlineMaterial;

    // Use this for initialization
    void Start()
    {
        GameObject devrimClone = Instantiate(this.gameObject, transform.position, transform.rotation);

        // Removing this script from the copy keeps the copy from cloning itself again when its own
        // Start would run.
        Destroy(devrimClone.GetComponent<GenerateOutline>());

        devrimClone.GetComponent<SkinnedMeshRenderer>().material = outlineMaterial;

        devrimClone.name = gameObject.name + "Outline";
        devrimClone.transform.parent = transform;

        Component[] children = devrimClone.GetComponents<Component>();

        foreach (Component comp in children)
        {
            // Transform cannot be destroyed and the renderer draws the outline, so only those two
            // survive on the copy's root.
            if ((comp as Transform) == null && (comp as SkinnedMeshRenderer) == null)
            {
                Destroy(comp);
            }
        }
    }
}
