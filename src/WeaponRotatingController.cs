/*
 * Spins one menu weapon transform about a shared axis. While rotation is allowed, Update turns the
 * target 0.3 degrees per frame. A swipe starts DoSwipeRotation, which pauses that spin, picks the
 * axis by swipe side and turns the target with a speed that decays along inertiaCurve. It then
 * allows the idle spin again, which keeps the swiped direction.
 */
using UnityEngine;
using System.Collections;

public class WeaponRotatingController : MonoBehaviour {

    bool _isRotatingAllow = true;
    public static WeaponRotatingController instance = null;

    private Transform objectToRotating;

    IEnumerator rotatingCoroutine;

    Vector3 RotationDir = Vector3.up;

    public AnimationCurve inertiaCurve;

    public bool IsRotatingAllow
    {
        get { return _isRotatingAllow; }
        set { _isRotatingAllow = value;
        if (!value)
        {
                StopRotatingCoroutine();
        }
        }

    }

    void Awake()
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

	void Update () {
        if (_isRotatingAllow && objectToRotating != null)
        {
            objectToRotating.Rotate(RotationDir,0.3f);
        }
	}

    public void SwipeDetect(float velocity, bool isRight)
    {
       
        if (rotatingCoroutine != null)
        {
            StopCoroutine(rotatingCoroutine);
        }
        rotatingCoroutine = DoSwipeRotation(velocity, isRight);
        StartCoroutine(rotatingCoroutine);
    }

    void StopRotatingCoroutine()
    {
        if (rotatingCoroutine != null)
        {
            StopCoroutine(rotatingCoroutine);
        }
    }

    /// <summary>
    /// The speed is doubled first. Each step waits two fixed updates, adds one deltaTime to the
    /// curve time and rotates by the start speed times the curve value, so velocity 5 gives 10
    /// degrees times the curve. The loop ends once the speed falls to 0.3 or below.
    /// </summary>
    IEnumerator DoSwipeRotation(float velocity, bool isRight)
    {
        _isRotatingAllow = false;
     
        Vector3 vec;
        if (isRight)
            vec =  Vector3.down;
        else
            vec = Vector3.up;

         RotationDir = vec;

        velocity *= 2;


        float startVelocity = velocity;
        float counter = 0;
        while(velocity > 0.3f)
        {
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();

            counter += Time.deltaTime;


            velocity = startVelocity * inertiaCurve.Evaluate(counter);
            objectToRotating.Rotate(vec, velocity);

        }

        _isRotatingAllow = true;
    }

    /// <summary>
    /// A transform becomes the target only if it is active and its Weapon child has a model, or the
    /// caller forces it.
    /// </summary>
    public void SetObjectToRotate(Transform obj, bool despiteThisRotate = false)
    {
        if (obj.FindChild("Weapon").childCount != 0 || despiteThisRotate)
        {
            if (obj.gameObject.activeInHierarchy)
            {
                objectToRotating = obj;
                IsRotatingAllow = true;
            }
        }
    }

}
