/*
 * Stops every action that was registered with this GameObject when the object is destroyed.
 */
using UnityEngine;
using UnityHelpers;

public class ActionBreaker : MonoBehaviour {


    void OnDestroy()
    {
        ActionManager.AbortTarget(gameObject);
    }

}
