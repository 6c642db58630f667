// Stand-in for NGUI (UIProgressBar): a value from 0 to 1 that fires onChange when it changes; draws nothing.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Changing value never resizes or fills the foreground widget, as NGUI's bar does.
/// </summary>
public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected UIWidget mFG;
    [SerializeField] protected float mValue = 1f;

    public UIWidget foregroundWidget
    {
        get { return mFG; }
        set { mFG = value; }
    }

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            if (current == null && enabled && gameObject.activeInHierarchy)
            {
                current = this;
                try { EventDelegate.Execute(onChange); }
                finally { current = null; }
            }
        }
    }
}
