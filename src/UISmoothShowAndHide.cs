using UnityEngine;

/// <summary>
/// Fades an NGUI widget in and out instead of switching it: Show activates the object and raises
/// the widget's alpha to 1, Hide lowers it to 0 and then deactivates the object. The fade runs on
/// real time, so slow motion does not stretch it.
/// </summary>
public class UISmoothShowAndHide : MonoBehaviour
{
    public float fadeDuration = 0.25f;

    private UIWidget _widget;
    private float _targetAlpha = 1f;
    private bool _fading;

    private UIWidget Widget
    {
        get
        {
            if (_widget == null)
            {
                _widget = GetComponent<UIWidget>();
            }
            return _widget;
        }
    }

    public void Show()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            if (Widget != null)
            {
                Widget.alpha = 0f;
            }
        }
        FadeTo(1f);
    }

    public void Hide()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        FadeTo(0f);
    }

    private void FadeTo(float alpha)
    {
        _targetAlpha = alpha;
        if (Widget == null || fadeDuration <= 0f)
        {
            if (Widget != null)
            {
                Widget.alpha = alpha;
            }
            Finish();
            return;
        }
        _fading = true;
    }

    private void Update()
    {
        if (!_fading)
        {
            return;
        }
        Widget.alpha = Mathf.MoveTowards(Widget.alpha, _targetAlpha, Time.unscaledDeltaTime / fadeDuration);
        if (Mathf.Approximately(Widget.alpha, _targetAlpha))
        {
            Finish();
        }
    }

    private void Finish()
    {
        _fading = false;
        if (_targetAlpha <= 0f)
        {
            gameObject.SetActive(false);
        }
    }
}
