/*
 * Singleton camera controller for a weapon menu that moves the camera between a start position and
 * a close-up near the weapon center point, and turns pinch or mouse-wheel input into zoom steps
 * and view switches. ChangeViewMode starts the MoveTo coroutine, which blocks zooming while it
 * runs and then stores the reached position in _startPos2 along with the full-screen flag. Update,
 * when _canZoom is set, reads a two-finger pinch first and the wheel otherwise; in full-screen it
 * steps toward or away from the point, and otherwise it calls ArsenalUI to switch views.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraMenuZoom : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance disables itself and leaves this
    /// unchanged.
    /// </summary>
    public static CameraMenuZoom instance = null;

    [SerializeField]
    Transform pointCenterWeapons;
    Camera cam;

    Vector3 _startPos;

    /// <summary>
    /// Position where the last MoveTo finished; zoom-out steps head for 2 * _startPos2 - point, the
    /// weapon point reflected through it, e.g. point (0,0,0) and _startPos2 (0,0,-0.67) give
    /// (0,0,-1.33).
    /// </summary>
    Vector3 _startPos2;
    /// <summary>
    /// Set once in Start, 1/1.5 units back along z from the weapon point, e.g. point (0,0,0) gives
    /// (0,0,-0.667); zoom-out leaves full-screen once z drops below this.
    /// </summary>
    Vector3 _fullScreenPos;

    public bool _canZoom;
    bool _isFullScreen;
    bool _isCamMoving;

    public float zoomMax = 0.3f;
    public float orthoZoomSpeed = 0.5f;
    public bool _canFullScreen = true;

    public bool CanZoom
    {
        set { _canZoom = value; }
    }

    public bool CanFullScreen
    {
        // True only when the flag is set, zoom is enabled, no move is running, the tutorial is
        // passed and the current item's WeaponContainerScript reports its weapon loaded.
        get { return _canFullScreen && _canZoom && !_isCamMoving && TutorialManager.TutorialPassed() && SwitchNavigatorClass.instance.CurrentItemGraphic.GetComponent<WeaponContainerScript>().WeaponSuccesfullyLoaded; }
        set { _canFullScreen = value; }
    }

    public bool CanZoomAndFullScreen
    {
        set { _canFullScreen = value; }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.Log("secound instance error");
            enabled = false;
        }

    }

    void Start()
    {
        cam = GetComponent<Camera>();
        _startPos = new Vector3(0, 0, -1f);
        _startPos2 = _startPos;
        _fullScreenPos = pointCenterWeapons.position - Vector3.forward / 1.5f;
    }

    public void ResetZoom()
    {
        // Snaps without a coroutine and leaves _isFullScreen and _startPos2 as they were.
        transform.position = _startPos;
    }

    public void SetCurrentStartPosDEBUG()
    {
        // Makes the current position the goal for ChangeViewMode(false) and ResetZoom.
        _startPos = transform.position;
    }

    public void ChangeViewMode(bool toFullScreen)
    {
        if (toFullScreen)
        {
            StartCoroutine(MoveTo(_fullScreenPos, toFullScreen));
        }
        else
        {
            StartCoroutine(MoveTo(_startPos, toFullScreen));
        }
    }

    IEnumerator MoveTo(Vector3 target, bool _toFullScreen)
    {
        // Both flags hold zoom input off until the camera arrives, moving 2 units per second with
        // one step per fixed-update wait.
        _isCamMoving = true;
        _canZoom = false;
        // Only the x distance is tested against 0.005; the assignment after the loop then places
        // the camera exactly on the target in all axes.
        while (Mathf.Abs(transform.position.x - target.x) > 0.005f)
        {
            transform.localPosition = Vector3.MoveTowards(transform.position, target, Time.deltaTime * 2f);
            yield return new WaitForFixedUpdate();
        }
        _canZoom = true;
        transform.localPosition = target;
        _startPos2 = transform.position;
        _isFullScreen = _toFullScreen;
        _isCamMoving = false;
    }


    void Update()
    {
        if (_canZoom)
        {
            if (Input.touchCount == 2)
            {
                if (pointCenterWeapons != null)
                {
                    // Store both touches.
                    Touch touchZero = Input.GetTouch(0);
                    Touch touchOne = Input.GetTouch(1);

                    // Find the position in the previous frame of each touch.
                    Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                    Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                    // Find the magnitude of the vector (the distance) between the touches in each frame.
                    float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                    float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                    // Find the difference in the distances between each frame.
                    float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
                    Debug.Log(deltaMagnitudeDiff);
                    if (deltaMagnitudeDiff < 0)
                    {
                        // Zoom-in stops once the camera is within zoomMax (0.3) of the weapon
                        // point.
                        if ((cam.transform.position - pointCenterWeapons.position).magnitude > zoomMax)
                        {
                            if (_isFullScreen)
                            {
                                cam.transform.localPosition = Vector3.MoveTowards(cam.transform.localPosition, pointCenterWeapons.position, 0.03f);
                            }
                            // Outside full-screen, a spread of more than 2 pixels in one frame
                            // calls ArsenalUI with true instead of moving the camera.
                            if (!_isCamMoving && _canFullScreen && !_isFullScreen && deltaMagnitudeDiff < -2)
                            {
                                ArsenalUI.instance.SwitchBetweenSkinsAndArsenal(true);
                            }
                        }
                    }
                    else if (deltaMagnitudeDiff > 0)
                    {
                        if (_isFullScreen)
                        {
                            cam.transform.localPosition = Vector3.MoveTowards(cam.transform.localPosition, 2 * _startPos2 - pointCenterWeapons.position, 0.03f);
                        }
                        if (!_isCamMoving && _isFullScreen)
                        {
                            // Once zooming out puts the camera behind the full-screen depth,
                            // ArsenalUI is called with false.
                            if (cam.transform.localPosition.z < _fullScreenPos.z)
                            {
                                ArsenalUI.instance.SwitchBetweenSkinsAndArsenal(false);
                            }
                        }
                    }
                }
            }
            else if (Input.GetAxis("Mouse ScrollWheel") != 0)
            {
                if (pointCenterWeapons != null)
                {
                    // Wheel input follows the pinch logic with 0.1-unit steps and no speed
                    // threshold for the switch.
                    if (Input.GetAxis("Mouse ScrollWheel") > 0f)
                    {
                        if ((cam.transform.localPosition - pointCenterWeapons.position).magnitude > zoomMax)
                        {
                            if (_isFullScreen)
                            {
                                cam.transform.localPosition = Vector3.MoveTowards(cam.transform.localPosition, pointCenterWeapons.position, 0.1f);
                            }
                            if (!_isCamMoving && _canFullScreen && !_isFullScreen)
                            {
                                ArsenalUI.instance.SwitchBetweenSkinsAndArsenal(true);
                            }
                        }
                    }
                    else if (Input.GetAxis("Mouse ScrollWheel") < 0f) //rauszoomen
                    {
                        if (_isFullScreen)
                        {
                            //zoom out funktion
                            cam.transform.localPosition = Vector3.MoveTowards(cam.transform.localPosition, 2 * _startPos2 - pointCenterWeapons.position, 0.1f);
                        }
                        if (!_isCamMoving && _isFullScreen)
                        {
                            if (cam.transform.localPosition.z < _fullScreenPos.z)
                            {
                                ArsenalUI.instance.SwitchBetweenSkinsAndArsenal(false);
                            }
                        }
                    }
                }
            }
        }
    }
}
