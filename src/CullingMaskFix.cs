using UnityEngine;

/// <summary>
/// This class prevents overriding camera's culling mask and respecting the one given in inspector
/// </summary>
public class CullingMaskFix : MonoBehaviour
{
	int startCullingMask;
	Camera cam;

	void Awake()
	{
		cam = GetComponent<Camera>();
        startCullingMask = cam.cullingMask;
    }

    void Update()
    {
        // Resets any culling mask change made at runtime back to the value read in Awake, every
        // frame.
        if (startCullingMask != cam.cullingMask)
        {
            cam.cullingMask = startCullingMask;
        }
    }

}
