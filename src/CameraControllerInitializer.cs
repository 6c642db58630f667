/*
 * Adds an AndroidCameraController to this GameObject in Awake, copies every inspector value here
 * onto it, then removes itself. Only the new controller stays on the object, so these fields
 * matter only until that first Awake. The three baseRotation fields fill the X, Y and Z components
 * of the controller's baseRotation vector.
 */
using UnityEngine;

public class CameraControllerInitializer : MonoBehaviour
{
    public bool playerRotationEnabled = true;
    public bool currentlyNavigating;
    public bool stopAfterNavigation;
    public bool playerDead;
    public float baseRotationY = 200f;
    public float rotationYRange = 70f;
    public float baseRotationX = 0f;
    public float baseRotationZ = 0f;
    public GameObject playerWeapon;
    public PlayerWeapon playerWeaponComponent;

    public const float defaultDuration = 2.5f;

    public UISmoothShowAndHide waitNotification;

    public GameObject PlayerBody;
    public float currentDuration = defaultDuration;
    public float sensitivity = 1f;


    void Awake()
    {
        // AddComponent on an active object runs the new component's own Awake right away, before
        // the assignments below. Anything that controller reads in its Awake therefore sees its
        // own defaults, not these values.
        CameraController cameraController = gameObject.AddComponent<AndroidCameraController>();

        cameraController.playerRotationEnabled = playerRotationEnabled;
        cameraController.currentlyNavigating = currentlyNavigating;
        cameraController.stopAfterNavigation = stopAfterNavigation;
        cameraController.playerDead = playerDead;
        cameraController.baseRotation.y = baseRotationY;
        cameraController.rotationYRange = rotationYRange;
        cameraController.baseRotation.x = baseRotationX;
        cameraController.baseRotation.z = baseRotationZ;
        cameraController.playerWeapon = playerWeapon;
        cameraController.playerWeaponComponent = playerWeaponComponent;
        cameraController.waitNotification = waitNotification;
        cameraController.currentDuration = currentDuration;
        cameraController.sensitivity = sensitivity;
        cameraController.PlayerBody = PlayerBody;

        // Destroy removes only this initializer, at the end of the frame.
        Destroy(this);
    }
}
