/*
 * Deactivates the game object it is attached to as soon as Awake runs.
 */
using UnityEngine;

public class DisableInReleaseBuild : MonoBehaviour
{

    void Awake()
    {
        gameObject.SetActive(false);
    }

}
