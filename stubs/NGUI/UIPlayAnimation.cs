// Stand-in for NGUI (UIPlayAnimation): plays its target Animation's clip when the object is clicked.
using AnimationOrTween;
using UnityEngine;

public class UIPlayAnimation : MonoBehaviour
{
    public Animation target;
    public string clipName;
    public Direction playDirection = Direction.Forward;

    protected virtual void Awake()
    {
        if (target == null) target = GetComponentInChildren<Animation>();
    }

    protected virtual void OnClick()
    {
        if (enabled) Play(true, false);
    }

    /// <summary>
    /// Plays the clip (the default clip when none is named). Forward plays in playDirection, otherwise
    /// in the opposite direction; the engine keeps only which clip is playing.
    /// </summary>
    public virtual void Play(bool forward, bool onlyIfDifferent)
    {
        if (target == null) return;
        Direction dir = forward ? playDirection : (Direction)(-(int)playDirection);
        if (onlyIfDifferent && target.isPlaying && dir != Direction.Toggle)
        {
            if (string.IsNullOrEmpty(clipName) || target.IsPlaying(clipName)) return;
        }
        if (!target.gameObject.activeInHierarchy) return;
        if (string.IsNullOrEmpty(clipName)) target.Play();
        else target.Play(clipName);
    }
}
