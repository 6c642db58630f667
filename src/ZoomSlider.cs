/*
 * Maps the vertical position of a scroll-view thumb to a camera zoom level for the player's
 * weapon. Start fetches the player manager, camera controller and UIScrollView and parks the
 * slider at the 1.5x position. OnEnable starts a coroutine that waits until the weapon is
 * initialized and then sets the slider's visibility. In each Update where aiming is possible, a
 * moved slider is clamped to the weapon's zoom range and converted to a zoom that sets
 * CameraZoomController.ZoomFactor and zoom mode; otherwise the slider follows the camera's field
 * of view. A weapon switch re-evaluates visibility with a fade.
 */
using System.Collections;
using UnityEngine;

public class ZoomSlider : MonoBehaviour
{
    private const float ANIMATION_SCALE = 0.02f;
    private const float REPEAT_RATE = 0.01f;
    /// <summary>
    /// Zoom runs from MIN_ZOOM 1.5 to 1.5 + ZOOM_RANGE = 15, matching the two marker positions.
    /// </summary>
    private const float MIN_ZOOM = 1.5f;
    private const float ZOOM_RANGE = 13.5f;

    public GameObject sliderCollider;
    public GameObject sliderSafetyZoneCollider;

    public UIWidget sprite;
    public Transform thumb;
    /// <summary>
    /// Local y of the thumb at 1.5x zoom and at 15x zoom.
    /// </summary>
    public float oneAndHalfXZoomPosition;
    public float fifteenZoomPosition;

    float minPosition;
    float maxPosition;

    UIScrollView _slider;
    CameraController _cameraController;
    PlayerManager _playerManager;
    Coroutine _determineZoomingCoroutine;

    UnityHelpers.Action _alphaAnim;
    float _opacity = 1f;
    float _targetOpacity;

    /// <summary>
    /// World y in the previous frame, used to detect dragging.
    /// </summary>
    float lastPosition;

    void Start()
    {
        EvtBase<EvtDelegate<string>>.Register("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);

        _playerManager = PlayerManager.instance;
        _cameraController = _playerManager.CameraControllerOwner.GetComponent<CameraController>();
        _slider = GetComponent<UIScrollView>();
        Debug.LogWarning(this.transform.position.y + " " + this.transform.localPosition.y + "  START @@@@@@@@ @@@@ @@@ @@ @ @@ @@@ @@@@ @@@@@@@@");
        lastPosition = this.transform.position.y;
        SetSliderPosition(oneAndHalfXZoomPosition);
    }

    void OnDestroy()
    {
        if (_alphaAnim != null)
        {
            _alphaAnim.Abort();
        }
        EvtBase<EvtDelegate<string>>.Unregister("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
    }

    public void OnEnable()
    {
        _determineZoomingCoroutine = StartCoroutine(DetermineZooming());
    }

    public void OnDisable()
    {
        if (_determineZoomingCoroutine != null)
        {
            StopCoroutine(_determineZoomingCoroutine);
        }
    }

    IEnumerator DetermineZooming()
    {
        while (_playerManager == null || _playerManager.playerWeapon == null || !_playerManager.playerWeapon.Initialized)
        {
            yield return new WaitForEndOfFrame();
        }
        SetButtonAlpha(0);
    }

    bool isAimModeAvailable()
    {
        if (_playerManager.playerWeapon == null)
        {
            return false;
        }

        // A weapon whose minimum and maximum zoom FOV are equal has nothing to slide between.
        if (_playerManager.playerWeapon.CurrentWeapon.aimModeAvailable && _playerManager.playerWeapon.CurrentWeapon.zoomFovMin != _playerManager.playerWeapon.CurrentWeapon.ZoomFovMax)
        {
            return true;
        }

        return false;
    }

    void OnWeaponSwitch(string weaponKey)
    {
        SetButtonAlpha(0.3f);
    }

    void SetButtonAlpha(float duration)
    {
        bool isAvailable = isAimModeAvailable();
        _targetOpacity = isAvailable ? 1 : 0;
        sliderCollider.SetActive(isAvailable);
        sliderSafetyZoneCollider.SetActive(isAvailable);
        // A new fade starts only when the target opacity changes, and it aborts any fade already
        // running.
        if (!Mathf.Approximately(_opacity, _targetOpacity))
        {
            _opacity = _targetOpacity;
            if (_alphaAnim != null)
            {
                _alphaAnim.Abort();
            }
            _alphaAnim = new UnityHelpers.FadeUISpriteTo(_targetOpacity, 0.3f);
            _alphaAnim.Start(sprite.gameObject);
        }
    }

    float ZoomToSliderPosition(float zoom)
    {
        // With markers at -100 and 100, zoom 1.5 maps to -100, zoom 15 to 100, and zoom 8.25 to 0.
        return oneAndHalfXZoomPosition + (zoom - MIN_ZOOM) / ZOOM_RANGE * (Mathf.Abs(oneAndHalfXZoomPosition) + Mathf.Abs(fifteenZoomPosition));
    }

    float SliderPositionToZoom(float position)
    {
        // This is the inverse of ZoomToSliderPosition: with the same markers, position 0 gives
        // -13.5 * (-100 / 200) + 1.5 = 8.25.
        return -ZOOM_RANGE * ((oneAndHalfXZoomPosition - position) / (Mathf.Abs(oneAndHalfXZoomPosition) + Mathf.Abs(fifteenZoomPosition))) + MIN_ZOOM;
    }

    void SetSliderPosition(float position)
    {
        // Moves the scroll view by the gap between the requested local y and the current local y.
        _slider.MoveRelative(Vector3.up * (position - transform.localPosition.y));
    }

    void ClampSlider()
    {
        minPosition = oneAndHalfXZoomPosition;
        // The upper bound is the slider position of this weapon's own maximum zoom.
        maxPosition = ZoomToSliderPosition(WeaponItem.FovToZoom(_playerManager.playerWeapon.CurrentWeapon.ZoomFovMax));
        if (transform.localPosition.y > maxPosition)
        {
            SetSliderPosition(maxPosition);
        }
        else if (transform.localPosition.y < minPosition)
        {
            SetSliderPosition(minPosition);
        }
    }

    void Update()
    {
        PlayerWeapon playerWeapon = _playerManager.playerWeapon;

        if (playerWeapon == null || !playerWeapon.Initialized)
        {
            return;
        }

        if (isAimModeAvailable() && _cameraController.playerShootingEnabled && playerWeapon.CanShoot && !playerWeapon.IsReloading)
        {
            // Zoom is recomputed only on frames where the slider actually moved.
            if (!Mathf.Approximately(lastPosition, transform.position.y))
            {
                WeaponItem weapon = playerWeapon.CurrentWeapon;
                ClampSlider();

                float zoom = SliderPositionToZoom(transform.localPosition.y);

                Debug.LogWarning("ZOOM :" + zoom + " curr: " + transform.position.y + " "  + transform.localPosition.y +" last: " + lastPosition + "  zamiana zastala @@@@@@@@ @@@@ @@@ @@ @ @@ @@@ @@@@ @@@@@@@@");

                if (zoom > WeaponItem.FovToZoom(weapon.zoomFovMin))
                {
                    // ZoomFactor is the zoom's fraction of the span between the zooms of
                    // zoomFovMin and ZoomFovMax; for example, a span of 2 to 10 with zoom 6 gives
                    // 0.5.
                    CameraZoomController.ZoomFactor = (zoom - WeaponItem.FovToZoom(weapon.zoomFovMin)) / (WeaponItem.FovToZoom(weapon.ZoomFovMax) - WeaponItem.FovToZoom(weapon.zoomFovMin));
                    playerWeapon.SetZoomMode(true);
                    Debug.LogWarning("ZOOM :" + zoom + " bedziemy przzyblizac? " + (lastPosition < transform.position.y) + " @@@@@@@@ @@@@ @@@ @@ @ @@ @@@ @@@@ @@@@@@@@");


                    // Each moving frame adds 1 to camera sensitivity when the slider moves up and
                    // subtracts 1 otherwise.
                    if (lastPosition < transform.position.y)
                    {
                        _cameraController.sensitivity = _cameraController.sensitivity + 1;    
                    }
                    else
                    {
                        _cameraController.sensitivity = _cameraController.sensitivity - 1;    
                    }
                }
                else
                {
                    // At or below the zoom of zoomFovMin, zoom mode is switched off.
                    CameraZoomController.ZoomFactor = 0;
                    playerWeapon.SetZoomMode(false);
                }
            }
        }
        else if (!playerWeapon.IsZooming && !playerWeapon.IsReloading && !playerWeapon.IsEnqueued(PlayerWeapon.State.Reloading))
            {
                // When the slider is not driving the zoom, it tracks the camera's current field of
                // view and is then clamped to the weapon's range.
                SetSliderPosition(ZoomToSliderPosition(WeaponItem.FovToZoom(_cameraController.CameraZoomController.Camera(0).fieldOfView)));
                ClampSlider();
            }

        lastPosition = this.transform.position.y;
    }
}
