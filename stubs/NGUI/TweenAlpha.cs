// Stand-in for NGUI (TweenAlpha): tweens the alpha of the widget or panel on the same object.
using UnityEngine;

/// <summary>
/// Fades only this object's UIRect, where NGUI also tries renderers, lights and child rects.
/// </summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIRect mRect;
    bool mCached;

    void Cache()
    {
        mCached = true;
        mRect = GetComponent<UIRect>();
    }

    public float value
    {
        get { if (!mCached) Cache(); return mRect != null ? mRect.alpha : 1f; }
        set { if (!mCached) Cache(); if (mRect != null) mRect.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
