// Stand-in for NGUI (TweenColor): tweens the colour of the widget on the same object.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget mWidget;
    bool mCached;

    void Cache()
    {
        mCached = true;
        mWidget = GetComponent<UIWidget>();
    }

    public Color value
    {
        get { if (!mCached) Cache(); return mWidget != null ? mWidget.color : Color.black; }
        set { if (!mCached) Cache(); if (mWidget != null) mWidget.color = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Color.Lerp(from, to, factor);
    }
}
