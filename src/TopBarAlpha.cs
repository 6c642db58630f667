using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks the menu's top bar, whose panel (or widget) alpha the menu screens fade in and out. The
/// system back button acts only while a top bar is visible, that is enabled and at least half
/// opaque.
/// </summary>
public class TopBarAlpha : MonoBehaviour
{
    private static readonly List<TopBarAlpha> activeBars = new List<TopBarAlpha>();

    public float visibleFromAlpha = 0.5f;

    private UIPanel _panel;
    private UIWidget _widget;

    public static bool IsVisible
    {
        get
        {
            foreach (TopBarAlpha bar in activeBars)
            {
                if (bar != null && bar.Alpha >= bar.visibleFromAlpha)
                {
                    return true;
                }
            }
            return false;
        }
    }

    private float Alpha
    {
        get
        {
            if (_panel == null && _widget == null)
            {
                _panel = GetComponent<UIPanel>();
                _widget = GetComponent<UIWidget>();
            }
            if (_panel != null)
            {
                return _panel.alpha;
            }
            if (_widget != null)
            {
                return _widget.alpha;
            }
            return 1f;
        }
    }

    private void OnEnable()
    {
        if (!activeBars.Contains(this))
        {
            activeBars.Add(this);
        }
    }

    private void OnDisable()
    {
        activeBars.Remove(this);
    }
}
