/*
 * Turns weapon firing into camera recoil and a sway while zoomed, exposed as RotationOffset and
 * PositionOffset for other code to apply. When the weapon-initialized event fires, it copies rate
 * of fire, accuracy and recoil parameters from the current weapon and starts two per-frame
 * coroutines; weapon switches copy them again. Shoot raises Recoil, capped at 1. The recoil
 * coroutine maps Recoil through curves to a target rotation and decays it, and the zoom coroutine
 * adds a periodic shake while in zoom mode.
 */
using System.Collections;
using UnityEngine;

public class CameraRecoil : MonoBehaviour
{
    const float linearBackingDelay = 2f;
    const float minZoomFrequency = 0.001f;
    const float resetZoomShakeSpeed = 5;

    public Vector2 RotationOffset
    {
        get { return recoilRotationOffset + zoomShakeRotationOffset; }
    }

	public Vector3 PositionOffset { get; private set;}
    public float Recoil { get; private set; }

    public float RateOfFire;
    public float Accuracy;
    public RecoilParameters RecoilParameters;
	public AimingUpgradeSet AimingUpgradeSet;
    public CameraZoomController cameraZoomController;

    private Vector2 targetRecoilRotation;
    private Vector2 recoilRotationOffset;
    private Vector2 zoomShakeRotationOffset;
    public float movementIncreaseFactor = 20;

    private float currentRecoilDecreaseFactor;
    private float zoomDuration;

    public PlayerWeapon playerWeapon;

    public void Awake()
    {
        EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
        EvtBase<EvtDelegate<string>>.Register("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
    }

    private void OnPlayerWeaponInitialized()
    {
        // A destroyed Unity object compares equal to null, so an event that reaches a destroyed
        // component does nothing.
        if (this == null)
        {
            return;
        }
        playerWeapon = GetComponent<PlayerWeapon>();
        if (AimingUpgradeSet == null)
        {
            DDebug.LogError("Set the aiming upgrade set in camera recoil", LogTags.defaultTag);
        }
        Recoil = 0;
        RateOfFire = playerWeapon.CurrentWeapon.RateOfFire;
        Accuracy = playerWeapon.CurrentWeapon.Accuracy;
        RecoilParameters = playerWeapon.CurrentWeapon.recoilParameters;
        currentRecoilDecreaseFactor = RecoilParameters.recoilsDecreaseFactor;

        // Both loops run every frame while the object is active and read RecoilParameters,
        // RateOfFire and Accuracy, so these are assigned before the loops start.
        StartCoroutine(RecoilCoroutine());
        StartCoroutine(ZoomCoroutine());
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate<string>>.Unregister("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
    }

    public void Shoot()
    {
        if (playerWeapon == null)
        {
            return;
        }
        if (cameraZoomController.ZoomEnabled)
        {
            // Zoomed shots add far less recoil: with increase 0.5, zoom factor 0.1 and accuracy 1,
            // a shot adds 0.05 instead of 0.5.
            Recoil = Mathf.Min(Recoil + RecoilParameters.recoilsIncreaseFactor * RecoilParameters.recoilZoomFactor * Accuracy, 1);
        }
        else
        {
            Recoil = Mathf.Min(Recoil + RecoilParameters.recoilsIncreaseFactor * Accuracy, 1);
        }
        // Each shot resets the decay rate, so decay restarts slowly and then speeds up through the
        // acceleration.
        currentRecoilDecreaseFactor = RecoilParameters.recoilsDecreaseFactor;
    }

    IEnumerator RecoilCoroutine()
    {
        while (true)
        {
            targetRecoilRotation.x = RecoilParameters.recoilCurveX.Evaluate(Recoil) * RecoilParameters.weaponRecoilFactor.x;
            // The vertical target follows the curve only briefly after a shot. With base decay 2,
            // RateOfFire 10 and acceleration 3, the threshold is 2.2 and is crossed about 0.067 s
            // after the last shot. After that, the y target slides to 0 at the current decay rate.
            if (currentRecoilDecreaseFactor < RecoilParameters.recoilsDecreaseFactor + 1 / RateOfFire * linearBackingDelay)
            {
                targetRecoilRotation.y = RecoilParameters.recoilCurveY.Evaluate(Recoil) * RecoilParameters.weaponRecoilFactor.y;
            }
            else
            {
                targetRecoilRotation.y = Mathf.MoveTowards(targetRecoilRotation.y, 0, currentRecoilDecreaseFactor * Time.deltaTime);
            }

            PositionOffset = transform.forward * RecoilParameters.positionOffsetCurve.Evaluate(Recoil) * Time.deltaTime;
            // The applied rotation chases the target at no more than cameraMaxDisplacement per
            // second, so sudden target jumps are smoothed.
            recoilRotationOffset = Vector2.MoveTowards(recoilRotationOffset, targetRecoilRotation, Time.deltaTime * RecoilParameters.cameraMaxDisplacement);

            if(AimingUpgradeSet)
            {
                AimingUpgradeSet.Recoil = Recoil;
            }

            // Recoil never drops below 0, and the decay rate keeps growing each frame until the
            // next shot resets it.
            Recoil = Mathf.Max(Recoil - currentRecoilDecreaseFactor * Time.deltaTime, 0);
            currentRecoilDecreaseFactor += RecoilParameters.recoilsDecreaseFactorAcceleration * Time.deltaTime;
            yield return null;
        }
    }

    IEnumerator ZoomCoroutine()
    {
        while (true)
        {
            if (playerWeapon.IsInZoomMode
                && Mathf.Abs(RecoilParameters.zoomShakeCycleDuration.x) > 0
                && Mathf.Abs(RecoilParameters.zoomShakeCycleDuration.y) > 0
                && RecoilParameters.zoomShakeMagnitude > 0)
            {
                Vector2 normalizedTimer;

                // With a FovToZoom result of 15 this is 0.9, and with 0 it is 0.1. The shake
                // magnitude is divided by this value, so its size depends on the current zoom FOV.
                var fov = 0.1f + (WeaponItem.FovToZoom(cameraZoomController.ZoomInFovCurrent) / 15.0f) * 0.8f;
                // Phase is the fractional part of elapsed cycles, in the range 0 to 1; for
                // example, zoomDuration 1.5 with a cycle of 1 and Accuracy 1 gives 0.5.
                normalizedTimer.x = (zoomDuration / RecoilParameters.zoomShakeCycleDuration.x) * Accuracy - Mathf.Floor((zoomDuration / RecoilParameters.zoomShakeCycleDuration.x) * Accuracy);
                normalizedTimer.y = (zoomDuration / RecoilParameters.zoomShakeCycleDuration.y) * Accuracy - Mathf.Floor((zoomDuration / RecoilParameters.zoomShakeCycleDuration.y) * Accuracy);
                zoomShakeRotationOffset = new Vector2(
                    RecoilParameters.zoomShakeCurveX.Evaluate(normalizedTimer.x) * RecoilParameters.zoomShakeMagnitude / fov,
                    RecoilParameters.zoomShakeCurveY.Evaluate(normalizedTimer.y) * RecoilParameters.zoomShakeMagnitude / fov)
                    * Accuracy;
                // Time is divided by Accuracy here and multiplied by it in the phase, so with
                // constant Accuracy the phase is plain seconds per cycle and only the amplitude
                // scales with Accuracy.
                zoomDuration += Time.deltaTime / Accuracy;
            }
            else
            {
                // Outside zoom, the sway eases back to zero at 5 per second and the phase restarts
                // on the next zoom.
                zoomShakeRotationOffset = Vector2.MoveTowards(zoomShakeRotationOffset, Vector2.zero, Time.deltaTime * resetZoomShakeSpeed);
                zoomDuration = 0;
            }
            yield return null;
        }
    }

    private void OnWeaponSwitch(string key)
    {
        RateOfFire = playerWeapon.CurrentWeapon.RateOfFire;
        Accuracy = playerWeapon.CurrentWeapon.Accuracy;
        RecoilParameters = playerWeapon.CurrentWeapon.recoilParameters;

        // Recoil is zeroed for the new weapon, and the running coroutines use the new parameters
        // from their next frame.
        Recoil = 0;
    }
}
