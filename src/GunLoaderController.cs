/*
 * Spins the first child 3 degrees about the z axis each frame.
 */
using UnityEngine;

public  class GunLoaderController : MonoBehaviour
{
    Transform LoaderSpinner;

    // Use this for initialization
    void Start()
    {
        LoaderSpinner = transform.GetChild(0);
    }

    void Update()
    {
        LoaderSpinner.Rotate(-Vector3.forward, 3f);
    }
}
