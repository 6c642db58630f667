/*
 * Produces two camera offsets: a hit rotation shake updated in Update and a grenade position
 * wobble from a coroutine. Shake picks a target from the side the hit came from. Update eases
 * toward that target over increaseTime, then back to zero over decreaseTime. The grenade event
 * starts a sinusoidal wobble that fades out.
 */
using System.Collections;
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    public Vector3 ShakeRotationOffset
    {
        get { return hitShakeOffset; }
    }

    public Vector3 ShakePositionOffset
    {
        get { return grenadeShakeOffset; }
    }

    public Vector3 shakeIncrease = new Vector3(-6, 0, 0);
    public AnimationCurve increaseCurve;
    public AnimationCurve deacreaseCurve;
    public float increaseTime;
    public float decreaseTime;
    public float time;

    private Vector3 hitTargetOffset;
    private Vector3 hitShakeOffset;
    private Vector3 grenadeShakeOffset;

    public bool isIncreasing;

    public float grenadeShakeDuration;
    public float grenadeShakeSpeed;
    public float grenadeShakeMagnitude;

    private void Start()
    {
        // An infinite time puts Update in the finished decrease branch, so the offset stays zero
        // until the first Shake.
        time = float.PositiveInfinity;
        EvtBase<EvtDelegate<Vector3>>.Register("HandGrenadeExploded", StartGrenadeShake);
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate<Vector3>>.Unregister("HandGrenadeExploded", StartGrenadeShake);
    }

    public void StartGrenadeShake(Vector3 grenadePosition)
    {
        // Each explosion starts its own coroutine; overlapping ones all write grenadeShakeOffset,
        // and the one that runs last in a frame wins.
        StartCoroutine(GrenadeShake());
    }

    public void Shake(Vector3 hitPosition)
    {
        time = 0;
        isIncreasing = true;

        // A hit straight to the right gives dot 1 and target (-1,-6,0), straight ahead gives dot 0
        // and target (-6,-1,0), and directly left gives (-1,6,0).
        var dot = Vector3.Dot((hitPosition - transform.position).normalized, transform.right);
        var targetShake = Vector3.Lerp(new Vector3(-6, dot < 0 ? 1 : -1, 0), new Vector3(-1, 6 * (dot < 0 ? 1 : -1), 0), Mathf.Abs(dot));

        shakeIncrease = targetShake;
        hitTargetOffset = shakeIncrease;
    }

    void Update()
    {
        time += Time.deltaTime;
        if (isIncreasing)
        {
            if (time > increaseTime)
            {
                isIncreasing = false;
                time = 0;
                // The target becomes zero for the return phase, and the early return skips this
                // frame's lerp.
                hitTargetOffset = Vector3.zero;
                return;
            }

            // Each frame lerps from the current value with the curve as the fraction, so how fast
            // it settles depends on the frame rate.
            hitShakeOffset = Vector3.Lerp(hitShakeOffset, hitTargetOffset, increaseCurve.Evaluate(time / increaseTime));
        }
        else
        {
            if (time < decreaseTime)
            {
                hitShakeOffset = Vector3.Lerp(hitShakeOffset, hitTargetOffset, deacreaseCurve.Evaluate(time / decreaseTime));
            }
            else
            {
                hitShakeOffset = Vector3.zero;
            }
        }
    }

    IEnumerator GrenadeShake()
    {
        float elapsed = 0.0f;

        float randomStartX = Random.Range(-1000.0f, 1000.0f);
        float randomStartY = Random.Range(-1000.0f, 1000.0f);

        while (elapsed < grenadeShakeDuration)
        {

            elapsed += Time.deltaTime;

            float percentComplete = elapsed / grenadeShakeDuration;
            // The damper stays 1 for the first 75% of the duration and then falls linearly to 0;
            // at 87.5% it is 0.5.
            float damper = 1.0f - Mathf.Clamp(4 * percentComplete - 3.0f, 0.0f, 1.0f);

            // Random start phases make each explosion wobble differently. grenadeShakeSpeed is the
            // number of radians the phase advances over the whole duration.
            float x = Mathf.Sin(randomStartX + percentComplete * grenadeShakeSpeed);
            float y = Mathf.Cos(randomStartY + percentComplete * grenadeShakeSpeed);

            x *= grenadeShakeMagnitude * damper;
            y *= grenadeShakeMagnitude * damper;


            grenadeShakeOffset = new Vector3(x, y, 0);
            yield return null;
        }

        // After the last frame the offset is zeroed, so the wobble never leaves a residue.
        grenadeShakeOffset = Vector3.zero;
    }
}
