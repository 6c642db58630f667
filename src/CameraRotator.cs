/*
 * Singleton orbit camera around a target transform. Assigning Target restarts a one-second camM
 * window; during it LateUpdate eases the camera onto the orbit at the current angles, and
 * afterwards holding the left mouse button places it there directly, with the wheel changing
 * distance. SetRotation adds yaw only outside the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraRotator : MonoBehaviour
{
    public static CameraRotator instance = null;

    /// <summary>
    /// x is yaw and y is pitch, as Quaternion.Euler(y, x, 0) uses them.
    /// </summary>
    float x;
    float y;

    IEnumerator camMoveCoroutine;

    Transform pointCenterWeapons;

    Vector3 _startPos;
    bool _camIsMoving;

    public Transform Target
    {
        set
        {
            target = value;
            // Stopping the old window first keeps _camIsMoving true for a full second after each
            // new target.
            StopCoroutine(camMoveCoroutine);
            camMoveCoroutine = camM();
            StartCoroutine(camMoveCoroutine);
        }
    }
    public Vector2 maxXAndY;
    public Vector2 minXAndY;
    private Transform target;
    private float distance = 0.75f;
    private float xSpeed = 120.0f;
    private float ySpeed = 120.0f;
    private float yMinLimit = -20.0f;
    private float yMaxLimit = 80;
    private float distanceMin = 0.5f;
    private float distanceMax = 2.0f;
    public float xMargin = 1.0f;
    public float yMargin = 1.0f;
    public float xSmooth = 8.0f;    // How smoothly the camera catches up with it's target movement in the x axis.
    public float ySmooth = 8.0f;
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
        // Created but not started, so the Target setter has a coroutine to stop.
        camMoveCoroutine = camM();
        _startPos = transform.position;
            Vector3 angles = transform.eulerAngles;
            x = angles.y;
            y = angles.x;
    }

    IEnumerator camM()
    {
        _camIsMoving = true;
        yield return new WaitForSeconds(1f);
        _camIsMoving = false;
    }

    void LateUpdate()
    {
        if (target)
        {
            if (!_camIsMoving)
            {
                if (Input.GetMouseButton(0))
                {
                    updateRotation();
                }
            }
            else
            {
                ResetPosition();
            }
        }
    }

    private void ResetPosition()
    {
        // Orbit point is target + rotation * (0, 0, -distance); e.g. zero angles, distance 0.75
        // and a target at the origin give (0, 0, -0.75). Rotation eases by deltaTime*4, position
        // moves 2 units per second.
        var rotation = Quaternion.Euler(y, x, 0);
        var negDistance = new Vector3(0.0f, 0.0f, -distance);
        var position = rotation * negDistance + target.position;

        transform.rotation = Quaternion.Lerp(transform.rotation, rotation,Time.deltaTime*4f);
        transform.position = Vector3.MoveTowards(transform.position, position,Time.deltaTime*2f);
    }

    public void SetRotation(float rot)
    {
        if (!_camIsMoving)
        {
            // e.g. rot 30 adds 10 degrees of yaw; no clamp is applied.
            x += rot / 3;
        }
    }

    private void updateRotation()
    {
        var rotation = Quaternion.Euler(y, x, 0);

        // The wheel value is added to distance and clamped to 0.5..2; e.g. 1.9 + 0.2 gives 2.0.
        distance = Mathf.Clamp(distance + Input.GetAxis("Mouse ScrollWheel"), distanceMin, distanceMax);

        RaycastHit hit;
        if (Physics.Linecast(target.position, transform.position, out hit))
        {
        }
        var negDistance = new Vector3(0.0f, 0.0f, -distance);
        var position = rotation * negDistance + target.position;

        transform.rotation = rotation;
        transform.position = position;
    }

    /// <summary>
    /// Wraps one turn, then clamps: 400 with limits -20..80 becomes 40; -370 becomes -10.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }
    //new scrollingcam that follows
    void TrackTarget()
    {

        float targetX = transform.position.x;
        float targetY = transform.position.y;
        // With xSmooth 8 at 60 frames per second, each frame covers about 0.13 of the gap; the
        // result is then kept inside minXAndY..maxXAndY and z is unchanged.
        targetX = Mathf.Lerp(transform.position.x, target.position.x, xSmooth * Time.deltaTime);
        targetY = Mathf.Lerp(transform.position.y, target.position.y, ySmooth * Time.deltaTime);

        // ... make sure the camera does not see outside the level.
        targetX = Mathf.Clamp(targetX, minXAndY.x, maxXAndY.x);
        targetY = Mathf.Clamp(targetY, minXAndY.y, maxXAndY.y);

        // Set the camera's position to the target position with the same z component.
        transform.position = new Vector3(targetX, targetY, transform.position.z);

    }
}
