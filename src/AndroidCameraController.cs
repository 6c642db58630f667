/*
 * Subclasses CameraController, overriding Awake only to call the base Awake unchanged.
 */
using UnityEngine;

public class AndroidCameraController : CameraController
{
    public override void Awake()
    {
        base.Awake();
    }
}
