/*
 * Destroys its own game object in Start when it sits at the scene root with no parent.
 */
using UnityEngine;

public class CheckParentOnStart : MonoBehaviour
{
    void Start()
    {
        if (transform.parent == null)
        {
            Destroy(gameObject);
        }
    }
}
