/*
 * Moves the field of view of a set of cameras toward a zoomed-in or zoomed-out target every frame.
 * The zoom-in target comes from the current weapon of the PlayerManager singleton. It is
 * interpolated between the weapon's min and max zoom FOV by the static ZoomFactor, and falls back
 * to a fixed value while no initialized weapon exists. The step size is fixed when the
 * weapon-initialized event arrives: the span from ZoomOutFOV down to the weapon's minimum zoom
 * FOV, covered in about AnimationDuration seconds. ZoomEnabled picks the target, and SetInstantly
 * snaps the cameras to it with no animation.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraZoomController : MonoBehaviour
{
    private const float defaultZoomIn = 26f;

    public bool ZoomInForDefault = false;

    private const float shakeFov = 0f;

    public float ZoomOutFOV = 60f;
    /// <summary>
    /// ZoomFactor 0 gives zoomFovMin and 1 gives ZoomFovMax. For example, min 20, max 40 and factor
    /// 0.5 give 30.
    /// </summary>
    public float ZoomInFovCurrent => UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon == null || UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.Initialized == false ? defaultZoomIn : Mathf.Lerp(UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.zoomFovMin, UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.ZoomFovMax, ZoomFactor);
    public float ZoomInFovMin => UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon == null || UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.Initialized == false ? defaultZoomIn : UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.zoomFovMin;
    public float ZoomInFovMax => UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon == null || UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.Initialized == false ? defaultZoomIn : UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.ZoomFovMax;

    /// <summary>
    /// Static, so every instance shares it. Each Awake resets it to 0.
    /// </summary>
    public static float ZoomFactor { get; set; }

    public float AnimationDuration = 0.5f;
    /// <summary>
    /// Lower bound that keeps the 1 / AnimationDuration in OnPlayerWeaponsLoaded finite.
    /// </summary>
    private static readonly float MIN_ANIMATION_DURATION = 0.00001f;

    [SerializeField] private Camera[] cameraSet;
    
    private float _zoomInOutFOVDiff;
    private float _animationSpeed;

    private bool _update;
    private bool _zoomEnabled;

    public bool ZoomEnabled
    {
        get { return _zoomEnabled; }
        set
        {
            // Assigning the current value again does nothing. Only a real change records _update.
            if (_zoomEnabled != value)
            {
                _zoomEnabled = value;
                _update = true;
            }
        }
    }
    
    public void SetInstantly()
    {
        for (int i = 0; i < cameraSet.Length; i++)
        {
            if (cameraSet == null)
            {
                continue;
            }
            
            _update = false;
            cameraSet[i].fieldOfView = _zoomEnabled ? ZoomInFovCurrent : ZoomOutFOV;
        }
    }

    private void Awake()
    {
        // The starting zoom state comes from the inspector flag.
        _zoomEnabled = ZoomInForDefault;

        if (AnimationDuration < MIN_ANIMATION_DURATION)
        {
            AnimationDuration = MIN_ANIMATION_DURATION;
            DDebug.LogWarning("Animation duration is too small. Setting value to " + MIN_ANIMATION_DURATION + ".", LogTags.defaultTag);
        }

        ZoomFactor = 0f;

        // Paired with the Unregister in OnDestroy, so the handler does not outlive this component.
        EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponsLoaded);
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponsLoaded);
    }

    private void OnPlayerWeaponsLoaded()
    {
        // Worked example: ZoomOutFOV 60, min zoom FOV 26 and duration 0.5 give a diff of 34 and a
        // speed of 2. That is 68 degrees per second, so 60 to 26 takes 0.5 s.
        _zoomInOutFOVDiff = (ZoomOutFOV - ZoomInFovMin);
        _animationSpeed = 1f / AnimationDuration;
        SetInstantly();
    }

    public void ShakeFov()
    {
        // Acts only while zoomed out, and skips null camera entries.
        if (!ZoomEnabled)
        {
            for (int i = 0; i < cameraSet.Length; i++)
            {
                if (cameraSet[i])
                {
                    Camera c = cameraSet[i];
                    c.fieldOfView = c.fieldOfView;
                }
            }
        }
    }

    void Update ()
    {
		// Until OnPlayerWeaponsLoaded has run, _zoomInOutFOVDiff is 0, so each MoveTowards step is
		// 0 and the cameras keep their current FOV.
		if(_zoomEnabled)
        {
            for (int i = 0; i < cameraSet.Length; i++)
            {
                // MoveTowards never overshoots, so the FOV stops exactly on the target.
                cameraSet[i].fieldOfView = Mathf.MoveTowards(cameraSet[i].fieldOfView, ZoomInFovCurrent, _zoomInOutFOVDiff * _animationSpeed * Time.deltaTime);
            }
        }
        else
        {
            for (int i = 0; i < cameraSet.Length; i++)
            {
                cameraSet[i].fieldOfView = Mathf.MoveTowards(cameraSet[i].fieldOfView, ZoomOutFOV, _zoomInOutFOVDiff * _animationSpeed * Time.deltaTime);
            }
            
        }
	}

    /// <summary>
    /// The index is not range-checked here, so an out-of-range value throws from the array access.
    /// </summary>
    public Camera Camera(int index)
    {
        return cameraSet[index];
    }
}
