/*
 * Pops the object in each time it is enabled: its scale jumps to zero, grows to 1.5 times the
 * scale it had in 0.1 seconds, settles back in another 0.1 seconds, and onComplete then runs if it
 * was set.
 */
using UnityEngine;

public class TweenBulb : MonoBehaviour
{
    public delegate void OnComplete();

    public OnComplete onComplete;

    void OnEnable()
    {
        Vector3 original = transform.localScale;
        Vector3 toZero = Vector3.zero;
        Vector3 toBig = original * 1.5f;
        transform.localScale = toZero;
        var tweenToBig = new UnityHelpers.ScaleTo(toBig, 0.1f);
        var tweenToOriginal = new UnityHelpers.ScaleTo(original, 0.1f);
        var seq = new UnityHelpers.Sequence(tweenToBig, tweenToOriginal);
        // onComplete is checked when the sequence is built, so assigning it after enabling has no
        // effect on that run.
        if (onComplete != null)
        {
		    seq.AddAction(new UnityHelpers.Call(()=>{
                onComplete();
            }));
        }
		seq.Start(gameObject);
    }
}
