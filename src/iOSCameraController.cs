/*
 * A CameraController subclass whose Awake override destroys this component at startup.
 */
using UnityEngine;

public class iOSCameraController : CameraController {

	public override void Awake()
    {
        Destroy(this);
    }
}
