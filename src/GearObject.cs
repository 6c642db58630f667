/*
 * Holds an animation state set and a mesh object for the inspector.
 */
using UnityEngine;

public class GearObject : MonoBehaviour 
{
    public AnimationStateSet animations = null;
    public GameObject meshObject = null;
}
