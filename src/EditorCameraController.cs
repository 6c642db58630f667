/*
 * A CameraController whose Awake does nothing except remove itself.
 */
using UnityEngine;

public class EditorCameraController : CameraController
{
    public override void Awake()
    {
        Destroy(this);
    }
}
