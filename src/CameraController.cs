/*
 * Drives a first-person camera from either device gyroscope attitude or accumulated swipe drag,
 * selected by currentControlsType. Each Update either turns toward a lock-on target, or runs the
 * gyro path (UpdateGyro, then AddRotationSample and SmoothedRotation, then UpdateCommon) or the
 * drag path (UpdateDrag, then UpdateCommon). Both paths write currentLocalRotation, with yaw
 * clamped to a window of ±rotationYRange around baseRotation.y. Update then layers recoil and
 * shake offsets onto currentLocalRotation and currentPosition to set the transform. Navigation
 * methods move the camera with ActionManager sequences or LeanTween and toggle rotation, shooting
 * and reloading flags; on arrival, resetAllGyro re-centres the gyro references. CacheValues must
 * run after every change to baseRotation.y so the cached yaw window stays in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Degrees of turn per unit of drag before zoom scaling. UpdateDrag divides it by the zoom
    /// level derived from the camera's field of view. Awake and the "swipeSensitivityChanged" event
    /// overwrite it.
    /// </summary>
    private float swipeSensitivity = .4f;
    /// <summary>
    /// AddDrag adds to this between frames and UpdateDrag uses it up and zeroes it. Arrival and
    /// revival also clear it, so a swipe made during a tween or death is not applied afterwards.
    /// </summary>
    private Vector2 dragAmount = Vector2.zero;

    public bool playerRotationEnabled = true;
    /// <summary>
    /// Compared against dragAmount in UpdateDrag to tell whether any drag arrived this frame.
    /// </summary>
    Vector2 _cachedZero = Vector2.zero;
    /// <summary>
    /// The y component is the centre of the allowed yaw window. Awake applies the whole vector to
    /// the transform, and navigation rewrites y.
    /// </summary>
    public Vector3 baseRotation = new Vector3(0, 200, 0);
    /// <summary>
    /// Half-width of the yaw window in degrees. With base y 200 and range 70, CacheValues gives an
    /// allowed yaw of 130 to 270.
    /// </summary>
    public float rotationYRange = 70;
    /// <summary>
    /// Tween length in seconds, read by moveToPosition and rotateToRotation. NavigateToPoint sets
    /// it before starting either tween.
    /// </summary>
    public float currentDuration = 2.5f;

    /// <summary>
    /// World rotation saved by playerDies and tweened back to by revivePlayer.
    /// </summary>
    private Quaternion onDeadRotation = Quaternion.identity;

    /// <summary>
    /// Static, so one value is shared by every instance. NotSet makes the first gyro frame call
    /// DetectBehavior.
    /// </summary>
    public static CameraBehavior _cameraBehavior = CameraBehavior.NotSet;


    public float sensitivity = 1;

    // The relation between the cameraBase and the input is the sensitivity

    private bool cameraControllEnabled = true;

    /// <summary>
    /// ResetBaseOrientation copies this into baseOrientation. Awake sets it to 90° about x for the
    /// listed device models.
    /// </summary>
    private Quaternion baseIdentity = Quaternion.Euler(0, 0, 0);

    private Quaternion baseOrientation = Quaternion.Euler(0, 0, 0);
    /// <summary>
    /// Yaw-only frame multiplied on the left of the gyro attitude in UpdateGyro and
    /// SetVerticalOffset.
    /// </summary>
    private Quaternion cameraBase = Quaternion.identity;
    /// <summary>
    /// Produced by UpdateCalibration. Its inverse enters referanceRotation.
    /// </summary>
    private Quaternion calibration = Quaternion.identity;
    private Quaternion baseOrientationRotationFix = Quaternion.identity;
    /// <summary>
    /// Equal to inverse(baseOrientation) times inverse(calibration). It is multiplied in front of
    /// the raw gyro attitude on the Unity gyro path.
    /// </summary>
    private Quaternion referanceRotation = Quaternion.identity;
    /// <summary>
    /// Stays true until a gyro reading with a nonzero x, y or z arrives, so the initial calibration
    /// in Update is retried every frame until then.
    /// </summary>
    bool firstUpdate = true;
    bool gyroUsed = true;
    Quaternion lastUsedGyro = Quaternion.identity;
    Quaternion gyroOffset = Quaternion.identity;
    bool setGyroUsed = true;
    /// <summary>
    /// GYRO selects the gyro path in Update; any other value uses swipe drag.
    /// </summary>
    public ControlsType currentControlsType;

    public bool currentlyNavigating = false;
    /// <summary>
    /// When true, arrival (or the instant variants) restores rotation, shooting and reloading and
    /// hides the wait notification.
    /// </summary>
    public bool stopAfterNavigation = false;

    public bool playerDead = false;

    public GameObject playerWeapon;
    public PlayerWeapon playerWeaponComponent;

    public const float defaultDuration = 2.5f;

    public UISmoothShowAndHide waitNotification;

    /// <summary>
    /// While true, Update only steers toward lockOnTarget and skips all input, recoil and shake.
    /// </summary>
    private bool isLockingOnTarget = false;
    private Transform lockOnTarget;
    private float lockOnTargetCameraSpeed = 0f;

    public GameObject PlayerBody;

    CameraZoomController cameraZoomController;

    public CameraZoomController CameraZoomController
    {
        get { return cameraZoomController; }
    }

    /// <summary>
    /// Reads stored preferences, sets the starting rotation, chooses the gyro source and subscribes
    /// to events. OnDestroy unsubscribes the same four handlers.
    /// </summary>
    public virtual void Awake()
    {
        // The volume is stored under the "volume" key with a default of 1; SetVolume writes the
        // same key.
        AudioListener.volume = ObscuredPrefs.GetFloat("volume", 1f);
        currentControlsType = UserPreferences.currentControlsType;
        swipeSensitivity = UserPreferences.SwipeSensitivity;
        EvtBase<EvtDelegate>.Register("controlsTypeChanged", UpdateControlsType);
        EvtBase<EvtDelegate<float>>.Register("swipeSensitivityChanged", SwipeSensitivityChanged);

        // currentLocalRotation and swipeTargetRotation are seeded from the applied rotation, so
        // the first Update rebuilds the transform from the same pose instead of snapping.
        transform.rotation = Quaternion.Euler(baseRotation);
        currentLocalRotation = transform.localRotation;
        gameObjectTransform = gameObject.transform;
        swipeTargetRotation = gameObjectTransform.localRotation;

        isLockingOnTarget = false;
        lockOnTarget = null;
        lockOnTargetCameraSpeed = 0f;

        DDebug.Log("Before SensorAndroid.startGyro()");
        DDebug.Log("Sensor android enabled");

        // For device models whose name contains one of these four codes, Unity's Input.gyro is
        // used instead of OpenDiveController, and the base orientation is tilted 90° about x to
        // match that attitude frame.
        if (SystemInfo.deviceModel.Contains("KFAP") || SystemInfo.deviceModel.Contains("KFTH") ||
            SystemInfo.deviceModel.Contains("KFJW") || SystemInfo.deviceModel.Contains("KFTT"))
        {
            this.useUnityGyro = true;
            Input.gyro.enabled = true;
            Input.compass.enabled = true;
            baseIdentity = Quaternion.Euler(90, 0, 0);
            baseOrientation = Quaternion.Euler(90, 0, 0);
            DDebug.Log("DETECTED KINDLE FIRE DEVICE, ENABLING NORMAL GYRO");
        }

        // Starts as false unless the device is in landscape right. Any other orientation leaves
        // the last value, which Update keeps refreshing on the non-Unity gyro path. It flips the
        // roll and the sign of the vertical offset there.
        if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
        {
            lastOrientationRight = true;
        }
        else if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
        {
            lastOrientationRight = false;
        }

        // These weapon visibility events switch the walking sound on and off.
        EvtBase<EvtDelegate>.Register("PlayerWeapon.MakeWeaponsAndHandVisible", SwitchWalkingSoundsOn);
        EvtBase<EvtDelegate>.Register("PlayerWeapon.MakeWeaponsAndHandInvisible", SwitchWalkingSoundsOff);
    }

    public void PauseSounds()
    {
        GetComponent<AudioSource>().mute = true;
    }

    public void ResumeSounds()
    {
        GetComponent<AudioSource>().mute = false;
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister("controlsTypeChanged", UpdateControlsType);
        EvtBase<EvtDelegate<float>>.Unregister("swipeSensitivityChanged", SwipeSensitivityChanged);
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.MakeWeaponsAndHandVisible", SwitchWalkingSoundsOn);
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.MakeWeaponsAndHandInvisible", SwitchWalkingSoundsOff);
    }

    private void UpdateControlsType()
    {
        currentControlsType = UserPreferences.currentControlsType;
    }

    private void SwipeSensitivityChanged(float value)
    {
        swipeSensitivity = value;
    }

    /// <summary>
    /// Fills the buffer with 15 copies of one rotation, so SmoothedRotation returns exactly that
    /// rotation until new samples arrive.
    /// </summary>
    private void ResetRotationSamples(Vector3 rotation)
    {
        rotationSamples.Clear();
        for (int i = 0; i < rotationSamplesBufferSize; i++)
            this.rotationSamples.AddLast(rotation);
    }

    /// <summary>
    /// Returns a weighted average of the buffered Euler samples only while zoomed with a sniper
    /// rifle; otherwise it returns the newest sample. It needs playerWeaponComponent set and a
    /// non-empty buffer, which AddRotationSample guarantees.
    /// </summary>
    private Quaternion SmoothedRotation()
    {
        if (playerWeaponComponent.IsInZoomMode &&
            playerWeaponComponent.CurrentWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            float x = 0;
            float y = 0;
            float z = 0;

            int k = 0;

            float weight = 0;
            foreach (Vector3 v in this.rotationSamples)
            {
                // Samples are newest first, so weights fall with age: k=0 gives 1, k=1 gives
                // 0.667, k=2 gives 0.5, and k=14 gives 0.125.
                float currentWeight = 1f / (k / 2f + 1f);
                x += v.x * currentWeight;
                y += v.y * currentWeight;
                z += v.z * currentWeight;
                k++;

                weight += currentWeight;
            }

            // Dividing by the weight sum normalises the average. Averaging the raw Euler
            // components works because AddRotationSample unwraps each sample to lie within 180° of
            // the newest.
            x /= weight;
            y /= weight;
            z /= weight;

            return Quaternion.Euler(x, y, z);
        }
        else
        {
            // First holds the newest sample because AddRotationSample pushes at the front.
            return Quaternion.Euler(rotationSamples.First.Value.x, rotationSamples.First.Value.y,
                rotationSamples.First.Value.z);
        }
    }

    /// <summary>
    /// Pushes a sample at the front and drops the oldest, keeping 15 entries. A short or empty
    /// buffer is first filled with this sample.
    /// </summary>
    private void AddRotationSample(Vector3 sample)
    {
        if (this.rotationSamples.Count < rotationSamplesBufferSize)
        {
            ResetRotationSamples(sample);
        }

        // Check for our 360 degree wrap condition
        if (sample.x - this.rotationSamples.First.Value.x > 180)
        {
            sample.x -= 360;
        }
        else if (this.rotationSamples.First.Value.x - sample.x > 180)
        {
            sample.x += 360;
        }

        if (sample.y - this.rotationSamples.First.Value.y > 180)
        {
            sample.y -= 360;
        }
        else if (this.rotationSamples.First.Value.y - sample.y > 180)
        {
            sample.y += 360;
        }

        if (sample.z - this.rotationSamples.First.Value.z > 180)
        {
            sample.z -= 360;
        }
        else if (this.rotationSamples.First.Value.z - sample.z > 180)
        {
            sample.z += 360;
        }

        this.rotationSamples.AddFirst(sample);
        this.rotationSamples.RemoveLast();
    }

    /// <summary>
    /// Picks AndroidGyro when OpenDiveController reports a gyro and forceSwipe is false, else
    /// AndroidCompass when an accelerometer exists, else RequirementsNotMet. Update only runs
    /// UpdateGyro for AndroidGyro and IOSGyro.
    /// </summary>
    public static void DetectBehavior(bool forceSwipe = false)
    {
        if (OpenDiveController.IsGyroAvailable() && !forceSwipe)
        {
            //Android with Gyro
            DDebug.Log("Android Gyro");
            _cameraBehavior = CameraBehavior.AndroidGyro;
        }
        else if (SystemInfo.supportsAccelerometer)
        {
            //Android with compass
            DDebug.Log("Android Accelerometer");
            _cameraBehavior = CameraBehavior.AndroidCompass;
        }
        else
        {
            DDebug.Log("Gyro or accelerometer not available");
            _cameraBehavior = CameraBehavior.RequirementsNotMet;
        }
    }

    /// <summary>
    /// The getter reports false without a weapon component. Turning shooting off also leaves zoom
    /// mode.
    /// </summary>
    public bool playerShootingEnabled
    {
        get { return playerWeaponComponent != null ? playerWeaponComponent.ShootingEnabled : false; }
        set
        {
            playerWeaponComponent.ShootingEnabled = value;
            if (!value && playerWeaponComponent.IsInZoomMode)
            {
                playerWeaponComponent.SetZoomMode(false);
            }
        }
    }

    /// <summary>
    /// Without a weapon component, the setter does nothing and the getter returns false.
    /// </summary>
    public bool playerReloadingEnabled
    {
        get { return playerWeaponComponent != null ? playerWeaponComponent.RelaodingEanabled : false; }
        set
        {
            if (playerWeaponComponent != null)
            {
                playerWeaponComponent.RelaodingEanabled = value;
            }
        }
    }

    /// <summary>
    /// Teleports to point and rotation, re-centres the yaw window on the rotation's y, and settles
    /// the end state at once instead of waiting for a tween. It finishes with resetAllGyro, so gyro
    /// motion is measured from the new pose.
    /// </summary>
    public void NavigateToPointInstantly(Vector3 point, Quaternion rotation, bool rotationEnabled = false,
        bool shootingEnabled = false, bool reloadingEnabled = false, bool stoppingAfterNavigation = false)
    {
        // Only logs; the navigation still proceeds.
        if (playerDead)
        {
            DDebug.LogError("Player dead and trying to navigate!");
        }

        this.currentlyNavigating = true;
        this.playerRotationEnabled = rotationEnabled;
        this.playerShootingEnabled = shootingEnabled;
        this.playerReloadingEnabled = reloadingEnabled;
        this.stopAfterNavigation = stoppingAfterNavigation;

        oldBaseRotationY = baseRotation.y;

        // currentPosition must follow, because Update rebuilds transform.position from it plus
        // recoil.
        currentPosition = transform.position = point;

        // Likewise for currentLocalRotation, which Update turns back into the transform rotation.
        transform.rotation = currentLocalRotation = rotation;
        baseRotation.y = rotation.eulerAngles.y;

        // Recomputes the yaw window around the new baseRotation.y.
        CacheValues();

        this.currentlyNavigating = false;
        if (this.stopAfterNavigation)
        {
            this.playerRotationEnabled = true;
            this.playerShootingEnabled = true;
            this.playerReloadingEnabled = true;
            if (this.waitNotification != null)
            {
                this.waitNotification.Hide();
            }
        }
        else if (!shootingEnabled)
        {
            if (this.waitNotification != null)
            {
                this.waitNotification.Show();
            }
        }

        resetAllGyro();
        playerWeaponComponent.ShootStop();
    }

    /// <summary>
    /// Changes only the control flags and the wait notification. It leaves the transform, the yaw
    /// window and the gyro references untouched.
    /// </summary>
    public void NavigateToClosePoint(Vector3 point, Quaternion rotation, bool rotationEnabled = false,
        bool shootingEnabled = false, bool reloadingEnabled = false, bool stoppingAfterNavigation = false)
    {
        if (playerDead)
        {
            DDebug.LogError("Player dead and trying to navigate!");
        }

        this.currentlyNavigating = true;
        this.playerRotationEnabled = rotationEnabled;
        this.playerShootingEnabled = shootingEnabled;
        this.playerReloadingEnabled = reloadingEnabled;
        this.stopAfterNavigation = stoppingAfterNavigation;

        this.currentlyNavigating = false;
        if (this.stopAfterNavigation)
        {
            this.playerRotationEnabled = true;
            this.playerShootingEnabled = true;
            this.playerReloadingEnabled = true;
            if (this.waitNotification != null)
            {
                this.waitNotification.Hide();
            }
        }
        else if (!shootingEnabled)
        {
            if (this.waitNotification != null)
            {
                this.waitNotification.Show();
            }
        }

        playerWeaponComponent.ShootStop();
    }

    public void HideWait()
    {
        if (this.waitNotification != null)
        {
            this.waitNotification.Hide();
        }
    }

    public void ShowWait()
    {
        if (this.waitNotification != null)
        {
            this.waitNotification.Show();
        }
    }

    /// <summary>
    /// Stops both mechanisms moveToPosition can use: ActionManager actions and LeanTween tweens on
    /// this object. playerPointReached then never fires for the cancelled move.
    /// </summary>
    public void CancelNavigation()
    {
        ActionManager.AbortTarget(gameObject);
        LeanTween.cancel(gameObject);
    }

    /// <summary>
    /// Starts a timed move. currentDuration is set first because moveToPosition and
    /// rotateToRotation read it. The weapon walks unless shooting is enabled or forceStateIdle is
    /// set.
    /// </summary>
    public void NavigateToPoint(Vector3 point, Quaternion rotation, float duration = defaultDuration,
        bool rotationEnabled = false, bool shootingEnabled = false, bool reloadingEnabled = false,
        bool stoppingAfterNavigation = false, bool forceStateIdle = false,
        LeanTweenType ease = LeanTweenType.notUsed, LeanTweenType rotationEase = LeanTweenType.notUsed)
    {
        currentDuration = duration;
        if (playerDead)
        {
            DDebug.LogError("Player dead and trying to navigate!");
        }

        if (this.waitNotification != null)
        {
            if (!shootingEnabled)
            {
                this.waitNotification.Show();
            }
            else
            {
                this.waitNotification.Hide();
            }
        }

        this.currentlyNavigating = true;
        this.playerRotationEnabled = rotationEnabled;
        this.playerShootingEnabled = shootingEnabled;
        this.playerReloadingEnabled = reloadingEnabled;
        this.stopAfterNavigation = stoppingAfterNavigation;

        oldBaseRotationY = baseRotation.y;

        if (playerWeaponComponent != null)
        {
            if (!shootingEnabled && !forceStateIdle)
            {
                playerWeaponComponent.WalkWithWeapon();
            }
            else
            {
                playerWeaponComponent.SetIdle();
            }
        }

        // An ease of notUsed makes the move use an ActionManager sequence; any other value uses
        // LeanTween.
        moveToPosition(point, ease);

        // With rotation disabled, the camera is tweened to the given rotation. With rotation
        // enabled, only the yaw window is re-centred and the player keeps looking freely.
        if (!rotationEnabled)
        {
            rotateToRotation(rotation.eulerAngles, rotationEase);
            playerWeaponComponent.ShootStop();
        }
        else
        {
            baseRotationYSet(rotation.eulerAngles.y);
        }
    }

    /// <summary>
    /// Both branches copy the tweened position into currentPosition on every update. Update writes
    /// currentPosition back into the transform while rotation is enabled, so without the copy the
    /// tween would be overwritten. Both branches end in playerPointReached.
    /// </summary>
    public void moveToPosition(Vector3 position, LeanTweenType ease)
    {
        if (walkingSoundEnabled)
        {
            PlayerManager.instance.PlayWalkSound();
        }

        // Marks a walk in progress so SwitchWalkingSoundsOff can stop the sound. Only arrival with
        // stopAfterNavigation clears it.
        shouldPlayWalkingSound = true;
        if (ease == LeanTweenType.notUsed)
        {
            var moveTo = new MoveTo(position, currentDuration, false);
            moveTo.onUpdate = () => { this.currentPosition = transform.position; };
            new Sequence(
                    moveTo,
                    new Call(playerPointReached))
                .Start(gameObject);
        }
        else
        {
            LTDescr moveTween = LeanTween.move(gameObject, position, currentDuration);
            moveTween.onUpdateVector3 = (Vector3 pos) => { this.currentPosition = pos; };
            moveTween.onComplete = playerPointReached;
        }
    }

    /// <summary>
    /// The tween runs only while player rotation is disabled, since Update would otherwise
    /// overwrite the transform from currentLocalRotation. The yaw window is re-centred in both
    /// cases.
    /// </summary>
    public void rotateToRotation(Vector3 rotation, LeanTweenType rotationEase)
    {
        if (!playerRotationEnabled)
        {
            if (rotationEase == LeanTweenType.notUsed)
            {
                new RotateQuaternionSpherically(Quaternion.Euler(rotation), currentDuration)
                    .Start(gameObject);
            }
            else
            {
                LTDescr rotationTween = LeanTween.rotate(gameObject, rotation, currentDuration);
            }
        }

        baseRotation.y = rotation.y;
        CacheValues();
    }

    private void baseRotationYSet(float rotation)
    {
        baseRotation.y = rotation;
        CacheValues();
    }

    /// <summary>
    /// Lazily resolves the weapon component from playerWeapon. Only the first-gyro-frame block
    /// calls it.
    /// </summary>
    void UpdateWeapon()
    {
        if (playerWeaponComponent == null && playerWeapon)
        {
            playerWeaponComponent = playerWeapon.GetComponent<PlayerWeapon>();
        }
    }

    /// <summary>
    /// Update and UpdateDrag use the recoil, shaker and zoom components without null checks.
    /// Without PlayerBody, Start returns early and animationController stays null.
    /// </summary>
    void Start()
    {
        cameraRecoil = GetComponent<CameraRecoil>();
        cameraShaker = GetComponent<CameraShaker>();
        cameraZoomController = GetComponentInChildren<CameraZoomController>();
        if (PlayerBody == null)
        {
            return;
        }
        animationController = PlayerBody.GetComponent<AnimationStateController>();
        if (animationController != null)
        {
            playerWeaponComponent.SetIdle();
        }
    }

    /// <summary>
    /// These four values are derived by CacheValues from baseRotation.y and rotationYRange.
    /// </summary>
    private float rotationYRangeDouble = 0f;

    private float minAngle = 0f;
    private float maxAngle = 0f;
    /// <summary>
    /// The yaw offset from minAngle at the midpoint of the region outside the window. UpdateCommon
    /// uses it to decide which edge is nearer. With range 70 it is 360−(360−140)/2 = 250.
    /// </summary>
    private float leftAngle = 0f;

    /// <summary>
    /// Counter for LockUserControlls and UnlockUserControlls. Update skips input and all transform
    /// writes while it is nonzero, so the calls must be balanced.
    /// </summary>
    [NonSerialized] public int locked;

    private CameraRecoil cameraRecoil;
    private CameraShaker cameraShaker;
    /// <summary>
    /// The previous frame's currentLocalRotation, used to measure how far the view moved for the
    /// recoil movement value.
    /// </summary>
    private Quaternion lastRotation;

    private Transform gameObjectTransform;

    private AnimationStateController animationController;
    private bool shouldPlayWalkingSound;

    void Update()
    {
        // Moves the forward vector toward the target direction by
        // lockOnTargetCameraSpeed·deltaTime, measured between unit vectors rather than in degrees.
        // The result is mirrored into currentLocalRotation so input resumes from it after the lock
        // ends.
        if (isLockingOnTarget)
        {
            gameObject.transform.forward = Vector3.MoveTowards(this.transform.forward,
                (lockOnTarget.position - this.transform.position).normalized, lockOnTargetCameraSpeed * Time.deltaTime);
            currentLocalRotation = gameObject.transform.localRotation;
            return;
        }

        // The non-Unity gyro source needs an OpenDiveController on this object. Every frame
        // without one, drag included, is skipped; once found, it is enabled.
        if (!useUnityGyro)
        {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                lastOrientationRight = true;
            }
            else if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
            {
                lastOrientationRight = false;
            }

            if (androidDiveController == null)
            {
                androidDiveController = gameObject.GetComponent<OpenDiveController>();
                if (androidDiveController == null)
                {
                    DDebug.LogError("Android dive controller is still null, exiting");
                    return;
                }

                androidDiveController.enabled = true;
            }
        }

        // The calibration order matters: RecalculateReferenceRotation reads the baseOrientation
        // and calibration set just before it. angleOffset then starts at the current gyro yaw.
        if (firstUpdate && currentControlsType == ControlsType.GYRO)
        {
            if (GetGyroQuaternion().x != 0f || GetGyroQuaternion().y != 0f || GetGyroQuaternion().z != 0f)
            {
                lastUsedGyro = GetGyroQuaternion();
                ResetBaseOrientation();
                UpdateCalibration(true);
                UpdateCameraBaseRotation(true);
                RecalculateReferenceRotation();
                angleOffset = ConvertRotation(referanceRotation * GetGyroQuaternion()).eulerAngles.y;
                DDebug.Log("startingAngleOffset " + angleOffset);
                CacheValues();
                firstUpdate = false;
            }

            UpdateWeapon();
        }

        // Dead or locked means no input, no recoil and no transform writes, so tweens such as the
        // death roll keep control of the transform.
        if (playerDead || locked != 0)
        {
            return;
        }

        if (currentControlsType == ControlsType.GYRO)
        {
            if (playerRotationEnabled)
            {
                // Only IOSGyro and AndroidGyro feed UpdateGyro. NotSet detects the behaviour this
                // frame, and that choice takes effect on the next frame.
                switch (_cameraBehavior)
                {
                    case CameraBehavior.NotSet:
                        DetectBehavior();
                        break;
                    case CameraBehavior.RequirementsNotMet:
                        break;
                    case CameraBehavior.IOSGyro:
                        UpdateGyro();
                        break;
                    case CameraBehavior.AndroidGyro:
                        UpdateGyro();
                        break;
                    case CameraBehavior.AndroidGyroCompass:
                        break;
                    case CameraBehavior.AndroidCompass:
                        break;
                }
            }
        }
        else
        {
            UpdateDrag();
        }

        // Converts x and y to signed angles so movement across 0/360 is small. For example, 359
        // and 1 become −1 and 1, a difference of 2 rather than 358.
        Vector3 currentEulers = currentLocalRotation.eulerAngles;
        Vector3 lastEulers = lastRotation.eulerAngles;
        if (currentEulers.x > 180)
        {
            currentEulers.x -= 360;
        }

        if (currentEulers.y > 180)
        {
            currentEulers.y -= 360;
        }

        if (lastEulers.x > 180)
        {
            lastEulers.x -= 360;
        }

        if (lastEulers.y > 180)
        {
            lastEulers.y -= 360;
        }

        // Roll is ignored. The pitch and yaw change, times deltaTime and movementIncreaseFactor,
        // is added to Movement and clamped to 0..1.
        lastEulers -= currentEulers;
        lastEulers.z = 0;

        cameraRecoil.AimingUpgradeSet.Movement = Mathf.Clamp01(cameraRecoil.AimingUpgradeSet.Movement +
                                                               lastEulers.magnitude * Time.deltaTime *
                                                               cameraRecoil.movementIncreaseFactor);
        lastRotation = currentLocalRotation;

        // The applied pose is currentLocalRotation plus shake plus the recoil x and y, at
        // currentPosition plus the recoil and shake offsets. Pitch is then clamped to −45..60 and
        // roll zeroed, on the transform only.
        if (playerRotationEnabled)
        {
            Vector3 lastRotation = currentLocalRotation.eulerAngles + cameraShaker.ShakeRotationOffset;
            lastRotation.x += cameraRecoil.RotationOffset.x;
            lastRotation.y += cameraRecoil.RotationOffset.y;

            transform.localRotation = Quaternion.Euler(lastRotation);
            transform.position = currentPosition + cameraRecoil.PositionOffset;
            transform.localPosition += cameraShaker.ShakePositionOffset;
            float xRotationLimited = transform.localEulerAngles.x;
            if (xRotationLimited > 180f)
            {
                xRotationLimited -= 360f;
            }

            xRotationLimited = Mathf.Clamp(xRotationLimited, -45f, 60f);
            transform.localEulerAngles = new Vector3(xRotationLimited, transform.eulerAngles.y, 0f);
        }
        else
        {
            // With rotation disabled, tweens own the transform; copying it back lets control
            // resume from the current pose when rotation is re-enabled.
            currentPosition = transform.position;
            currentLocalRotation = transform.rotation;
        }
    }

    /// <summary>
    /// Subtracts recoil and shake from the current rotation so those effects do not accumulate,
    /// then adds the scaled drag: y lowers pitch and x raises yaw. For example, drag (10,0) with
    /// sensitivity 0.4 at zoom 2 gives +2° of yaw.
    /// </summary>
    private void UpdateDrag()
    {
        if (dragAmount != _cachedZero)
        {
            dragAmount *= swipeSensitivity / WeaponItem.FovToZoomRounded(cameraZoomController.Camera(0).fieldOfView);

            _cachedEuler = transform.rotation.eulerAngles - new Vector3(cameraRecoil.RotationOffset.x,
                               cameraRecoil.RotationOffset.y, 0f) -
                           cameraShaker.ShakeRotationOffset;
            swipeTargetRotation =
                Quaternion.Euler(_cachedEuler.x - dragAmount.y, _cachedEuler.y + dragAmount.x, _cachedEuler.z);
            // On the first drag frame after an idle frame the previous target is set to the new
            // one, so the halfway lerp starts without a jump.
            if (noDrag)
            {
                previousTargetRotation = swipeTargetRotation;
                noDrag = false;
            }

            lerpedRotation = Quaternion.Lerp(previousTargetRotation, swipeTargetRotation, .5f);
            UpdateCommon(lerpedRotation);
            dragAmount = Vector2.zero;
            previousTargetRotation = swipeTargetRotation;
        }
        else
        {
            noDrag = true;
        }
    }

    /// <summary>
    /// shootEnabled is the inverse of the shooting flag read before any flags are restored. So the
    /// gyro is re-centred only when the player arrived with shooting disabled.
    /// </summary>
    void playerPointReached()
    {
        bool shootEnabled = true;
        if (playerShootingEnabled)
        {
            shootEnabled = false;
        }

        this.currentlyNavigating = false;
        if (this.stopAfterNavigation)
        {
            this.playerRotationEnabled = true;
            this.playerShootingEnabled = true;
            this.playerReloadingEnabled = true;
            if (this.waitNotification != null)
            {
                this.waitNotification.Hide();
            }

            PlayerManager.instance.WalkingFinished();
            shouldPlayWalkingSound = false;
            if (playerWeaponComponent != null)
            {
                playerWeaponComponent.SetIdle();
            }
        }
        else
        {
        }

        if (shootEnabled)
        {
            resetAllGyro();
        }

        dragAmount = Vector2.zero;
    }

    /// <summary>
    /// Re-centres the gyro so the current view is kept. It rebuilds cameraBase from the current
    /// yaw, recalibrates horizontally, then sets angleOffset to the gap between the current yaw and
    /// what the gyro path gives now. For example, current yaw 200 and computed yaw 185 give an
    /// offset of 15.
    /// </summary>
    private void resetAllGyro()
    {
        oldBaseRotationY = baseRotation.y;
        SetCameraBaseRotation(currentLocalRotation.eulerAngles.y);
        UpdateCalibration(true);
        RecalculateReferenceRotation();
        lastUsedGyro = GetGyroQuaternion();
        Quaternion resetedRotation = Quaternion.identity;

        if (useUnityGyro)
        {
            resetedRotation = cameraBase * ConvertRotation(referanceRotation * GetGyroQuaternion());
        }
        else
        {
            // On the non-Unity path the current yaw is first snapped to baseRotation.y.
            currentLocalRotation = Quaternion.Euler(currentLocalRotation.eulerAngles.x, baseRotation.y,
                currentLocalRotation.eulerAngles.z);
            resetedRotation = cameraBase * GetGyroQuaternion();
        }

        angleOffset = currentLocalRotation.eulerAngles.y - resetedRotation.eulerAngles.y;

        CacheValues();

        // Refills the samples with the current pose, so smoothing does not blend in the pre-reset
        // orientation.
        ResetRotationSamples(currentLocalRotation.eulerAngles);
    }

    /// <summary>
    /// Returns Unity's attitude or the OpenDiveController rotation. It returns identity when that
    /// controller is missing, and also outside gyro mode, where no lookup is attempted.
    /// </summary>
    private Quaternion GetGyroQuaternion()
    {
        if (useUnityGyro)
        {
            return Input.gyro.attitude;
        }

        if (androidDiveController == null)
        {
            if (currentControlsType == ControlsType.GYRO)
            {
                androidDiveController = gameObject.GetComponent<OpenDiveController>();
                if (androidDiveController == null)
                {
                    DDebug.LogError("Android dive controller is still null, exiting");

                    return Quaternion.identity;
                }
            }
            else
            {
                return Quaternion.identity;
            }
        }

        return androidDiveController.GetRotation();
    }

    /// <summary>
    /// Composes cameraBase, yaw angleOffset and the device attitude. Pitch is made signed and
    /// clamped to ±90, the vertical offset is applied as a local pitch, and the result is smoothed
    /// and handed to UpdateCommon.
    /// </summary>
    private void UpdateGyro()
    {
        Quaternion newRotation;
        if (useUnityGyro)
        {
            newRotation = cameraBase * Quaternion.Euler(0, angleOffset, 0) *
                          ConvertRotation(referanceRotation * GetGyroQuaternion());
            Vector3 rotation = newRotation.eulerAngles;

            if (rotation.x > 180)
            {
                rotation.x -= 360;
            }

            rotation.x *= sensitivity;
            rotation.x = Mathf.Clamp(rotation.x, -90, 90);
            // Scales yaw about the window centre. For example, base 200, yaw 230 and sensitivity
            // 1.5 give 245.
            rotation.y = (rotation.y - baseRotation.y) * sensitivity + baseRotation.y;
            newRotation = Quaternion.Euler(rotation);
            newRotation = newRotation * Quaternion.Euler(-currentVerticalOffset, 0f, 0f);

            AddRotationSample(newRotation.eulerAngles);
            newRotation = SmoothedRotation();

            UpdateCommon(newRotation);
        }
        else
        {
            // This path applies no sensitivity and no reference rotation; the sign of the offset
            // depends on the landscape side.
            _newRotation = cameraBase * Quaternion.Euler(0, angleOffset, 0) * GetGyroQuaternion();
            _eu = _newRotation.eulerAngles;
            if (_eu.x > 180f)
            {
                _eu.x -= 360f;
            }

            if (_eu.x < -180f)
            {
                _eu.x += 360f;
            }

            _eu.x = Mathf.Clamp(_eu.x, -90, 90);

            _newRotation = Quaternion.Euler(_eu);
            if (lastOrientationRight)
            {
                _newRotation = _newRotation * Quaternion.Euler(currentVerticalOffset, 0, 0);
            }
            else
            {
                _newRotation = _newRotation * Quaternion.Euler(-currentVerticalOffset, 0, 0);
            }

            AddRotationSample(_newRotation.eulerAngles);
            _newRotation = SmoothedRotation();

            UpdateCommon(_newRotation);
        }
    }

    /// <summary>
    /// Measures the current gyro pitch with the same composition as UpdateGyro, scales it by
    /// sensitivity, clamps it to ±clampOverride (default 45) and stores it. UpdateGyro then applies
    /// it as a counter-pitch, so the present holding angle reads as roughly level.
    /// </summary>
    public void SetVerticalOffset(float clampOverride = 45f)
    {
        if (useUnityGyro)
        {
            _newRotation = cameraBase * Quaternion.Euler(0, angleOffset, 0) *
                           ConvertRotation(referanceRotation * GetGyroQuaternion());
        }
        else
        {
            _newRotation = cameraBase * Quaternion.Euler(0, angleOffset, 0) * GetGyroQuaternion();
        }

        _eu = _newRotation.eulerAngles;

        if (_eu.x > 180)
        {
            _eu.x -= 360;
        }

        _eu.x *= sensitivity;
        _eu.x = Mathf.Clamp(_eu.x, -clampOverride, clampOverride);

        currentVerticalOffset = _eu.x;
    }

    /// <summary>
    /// Clamps yaw to the window. Progress is yaw minus minAngle over twice the range, with one
    /// branch each for a window inside 0..360, crossing 0 and crossing 360. When none applies, for
    /// example minAngle exactly 0 or a range of 180 or more, progress stays 0 and yaw is not
    /// clamped.
    /// </summary>
    private void UpdateCommon(Quaternion newRotation)
    {
        _rotationProgress = 0;
        _angle = newRotation.eulerAngles.y;

        if (minAngle > 0 && maxAngle < 360)
        {
            _angle = _angle - minAngle;

            // An offset past leftAngle lies nearer the min edge, so it is forced negative. For
            // example, base 30 and range 70 give min −40; yaw 300 gives 340>250, clamped to the
            // min edge, while yaw 200 gives 240/140=1.71, clamped to the max edge.
            if (_angle > leftAngle)
            {
                _rotationProgress = -1;
            }
            else
            {
                _rotationProgress = _angle / rotationYRangeDouble;
            }
        }
        else if (minAngle < 0 && maxAngle < 360)
        {
            _angle = _angle - minAngle;

            if (_angle > 360)
            {
                _angle -= 360;
            }

            if (_angle > leftAngle)
            {
                _rotationProgress = -1;
            }
            else
            {
                _rotationProgress = _angle / rotationYRangeDouble;
            }
        }
        else if (minAngle > 0 && maxAngle > 360)
        {
            _angle = _angle + (360 - minAngle);

            if (_angle > 360)
            {
                _angle -= 360;
            }

            if (_angle > leftAngle)
            {
                _rotationProgress = -1;
            }
            else
            {
                _rotationProgress = _angle / rotationYRangeDouble;
            }
        }

        // Beyond max, yaw is pinned to the edge and angleOffset absorbs the overshoot. For
        // example, with the window 130..270, yaw 300 gives angle 170, so the offset drops by
        // 170−140=30.
        if (_rotationProgress > 1)
        {
            angleOffset -= _angle - maxAngle + minAngle;
            if (angleOffset > 360)
            {
                angleOffset -= 360;
            }

            newRotation = Quaternion.Euler(newRotation.eulerAngles.x, baseRotation.y + rotationYRange,
                newRotation.eulerAngles.z);
        }
        else if (_rotationProgress < 0)
        {
            angleOffset -= _angle;
            newRotation = Quaternion.Euler(newRotation.eulerAngles.x, baseRotation.y - rotationYRange,
                newRotation.eulerAngles.z);
        }

        if (playerRotationEnabled)
        {
            if (!useUnityGyro && currentControlsType == ControlsType.GYRO && lastOrientationRight)
            {
                // On the non-Unity gyro path in landscape right, the result is rolled 180°.
                newRotation = newRotation * Quaternion.Euler(0, 0, 180);
            }

            currentLocalRotation = newRotation;

            // Refills the samples with the applied rotation, so the next sample is unwrapped and
            // averaged against it.
            ResetRotationSamples(currentLocalRotation.eulerAngles);
        }
    }

    private void SetAngleOffsetAfterNavigation()
    {
        angleOffset = angleOffset + oldBaseRotationY - baseRotation.y;
    }

    /// <summary>
    /// Re-runs Awake, resetting the pose to baseRotation, then forces the static behaviour for
    /// every instance. IOSGyro makes Update use UpdateGyro; AndroidCompass makes gyro mode apply no
    /// gyro input.
    /// </summary>
    public void ForceGyro()
    {
        Awake();
        _cameraBehavior = CameraBehavior.IOSGyro;
    }

    public void ForceCompass()
    {
        Awake();
        _cameraBehavior = CameraBehavior.AndroidCompass;
    }

    /// <summary>
    /// For base y 200 and range 70: double range 140, min 130, max 270, leftAngle 250.
    /// </summary>
    void CacheValues()
    {
        rotationYRangeDouble = 2f * rotationYRange;
        minAngle = baseRotation.y - rotationYRange;
        maxAngle = baseRotation.y + rotationYRange;
        leftAngle = 360 - (360 - rotationYRangeDouble) / 2f;
    }

    void SetVolume(float volume)
    {
        ObscuredPrefs.SetFloat("volume", volume);
        AudioListener.volume = volume;
        ObscuredPrefs.Save();
    }

    void ResetBaseOrientation()
    {
        baseOrientation = baseIdentity;
    }

    /// <summary>
    /// Horizontal mode projects the gyro's backward vector onto the xy plane and takes the rotation
    /// from up to it. It falls back to identity when the projection is zero.
    /// </summary>
    void UpdateCalibration(bool onlyHorizontal)
    {
        if (onlyHorizontal)
        {
            var fw = GetGyroQuaternion() * -Vector3.forward;
            fw.z = 0;
            if (fw == Vector3.zero)
            {
                calibration = Quaternion.identity;
            }
            else
            {
                calibration = (Quaternion.FromToRotation(baseOrientationRotationFix * Vector3.up, fw));
            }
        }
        else
        {
            calibration = (GetGyroQuaternion());
        }
    }

    /// <summary>
    /// Horizontal mode keeps only the yaw of the current view. When looking straight up or down the
    /// projection is zero and the base becomes identity.
    /// </summary>
    void UpdateCameraBaseRotation(bool onlyHorizontal)
    {
        if (onlyHorizontal)
        {
            Vector3 fw = (currentLocalRotation * Vector3.forward);
            fw.y = 0;
            if (fw == Vector3.zero)
            {
                cameraBase = Quaternion.identity;
            }
            else
            {
                cameraBase = Quaternion.FromToRotation(Vector3.forward, fw);
            }
        }
        else
        {
            this.cameraBase = currentLocalRotation;
        }

        DDebug.Log("Camera base " + cameraBase.eulerAngles);
    }

    void RecalculateReferenceRotation()
    {
        // Must run after baseOrientation and calibration are updated, as Update and resetAllGyro
        // do.
        referanceRotation = Quaternion.Inverse(baseOrientation) * Quaternion.Inverse(calibration);
    }

    void SetCameraBaseRotation(float rotationY)
    {
        if (rotationY == 0)
        {
            cameraBase = Quaternion.identity;
        }
        else
        {
            cameraBase = Quaternion.Euler(0, rotationY, 0);
        }
    }

    /// <summary>
    /// Because q and −q are the same rotation, this equals negating x and y, which reverses the
    /// sense of rotation about those two axes.
    /// </summary>
    static Quaternion ConvertRotation(Quaternion q)
    {
        return new Quaternion(q.x, q.y, -q.z, -q.w);
    }

    /// <summary>
    /// Stops fire via the PlayerWeapon on this object, saves the world rotation and rolls 90° off
    /// each axis over 0.5 s. The dead flag stops Update from overwriting the tween.
    /// </summary>
    public void playerDies()
    {
        gameObject.GetComponent<PlayerWeapon>().ShootStop();
        playerDead = true;
        onDeadRotation = gameObjectTransform.rotation;

        LTDescr ltDescr = LeanTween.rotateLocal(gameObject,
            gameObjectTransform.localRotation.eulerAngles - new Vector3(90f, 90f, 90f), .5f);
        ltDescr.setEase(LeanTweenType.easeOutQuad);
    }

    /// <summary>
    /// The 0.7 s delay outlasts the 0.5 s return tween, so Update resumes only once the pose is
    /// restored.
    /// </summary>
    public void revivePlayer()
    {
        LTDescr ltDescr = LeanTween.rotate(gameObject, onDeadRotation.eulerAngles, .5f);
        ltDescr.setEase(LeanTweenType.easeOutQuad);
        LeanTween.delayedCall(gameObject, .7f, setPlayerAlive);
    }

    void setPlayerAlive()
    {
        playerDead = false;
        dragAmount = Vector2.zero;
    }

    public void LockUserControlls()
    {
        locked++;
    }

    public void UnlockUserControlls()
    {
        locked--;
    }

    /// <summary>
    /// Re-centres yaw first so the vertical offset is measured against the fresh references.
    /// </summary>
    public void ResetGyroAndCenter()
    {
        resetAllGyro();
        SetVerticalOffset();
    }

    public void SwitchWalkingSoundsOn()
    {
        walkingSoundEnabled = true;
    }

    /// <summary>
    /// Stops the walk sound only if a walk is currently marked in progress.
    /// </summary>
    public void SwitchWalkingSoundsOff()
    {
        walkingSoundEnabled = false;
        if (shouldPlayWalkingSound)
        {
            PlayerManager.instance.WalkingFinished();
        }
    }

    /// <summary>
    /// Calls within one frame add up and are consumed together by the next UpdateDrag.
    /// </summary>
    public void AddDrag(Vector2 currentDrag)
    {
        dragAmount += currentDrag;
    }

    public float swipeLerp = 50f;

    private Quaternion swipeTargetRotation;
    private Quaternion lerpedRotation;
    private bool noDrag = true;


    [NonSerialized] private float currentVerticalOffset = 0;

    private bool walkingSoundEnabled = true;

    /// <summary>
    /// Newest sample first. It holds 15 entries once AddRotationSample has filled it.
    /// </summary>
    LinkedList<Vector3> rotationSamples = new LinkedList<Vector3>();
    float yRotationProgress = .5f;
    float xRotationProgress = .5f;

    Quaternion previousTargetRotation = Quaternion.identity;

    private bool lastOrientationRight;
    private float oldBaseRotationY;
    /// <summary>
    /// Extra yaw in degrees inserted between cameraBase and the gyro attitude. It is set at the
    /// first gyro frame, by resetAllGyro and when UpdateCommon clamps.
    /// </summary>
    private float angleOffset;

    /// <summary>
    /// Set in Awake for the listed models. It selects both the attitude source and the rotation
    /// math used.
    /// </summary>
    [NonSerialized] private bool useUnityGyro = false;

    private const float lowPassFilterFactor = .4f;

    /// <summary>
    /// The controller's own rotation before recoil and shake; Update builds the transform from it.
    /// </summary>
    private Quaternion currentLocalRotation;
    private Vector3 currentPosition;

    private const int rotationSamplesBufferSize = 15;

    /// <summary>
    /// A null target turns the lock off. maxCameraSpeed is applied per second through MoveTowards.
    /// </summary>
    public void LockCameraOnTarget(Transform target, float maxCameraSpeed)
    {
        lockOnTarget = target;
        isLockingOnTarget = lockOnTarget == null ? false : true;
        lockOnTargetCameraSpeed = maxCameraSpeed;
    }

    private OpenDiveController androidDiveController;
    private float _rotationProgress;

    /// <summary>
    /// Scratch values that UpdateGyro and SetVerticalOffset overwrite before reading.
    /// </summary>
    private Quaternion _newRotation = Quaternion.identity;

    private Vector3 _eu = Vector3.zero;
    private float _angle;

    /// <summary>
    /// Scratch value for UpdateDrag, overwritten before each read.
    /// </summary>
    private Vector3 _cachedEuler = Vector3.zero;
}
