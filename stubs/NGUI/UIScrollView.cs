// Stand-in for NGUI (UIScrollView): moves its panel's content (by drags along its movement), with momentum that dies away over time.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    /// <summary>The axes a drag moves the content along.</summary>
    public Movement movement = Movement.Horizontal;

    /// <summary>Content movement per second still to be applied; it decays to rest.</summary>
    public Vector3 currentMomentum = Vector3.zero;

    // How quickly momentum dies away (per second).
    const float momentumDamping = 9f;

    UIPanel mPanel;
    Vector3 mStartPosition;
    Vector2 mStartOffset;
    bool mInit;

    void Init()
    {
        if (mInit) return;
        mInit = true;
        mPanel = GetComponent<UIPanel>();
        mStartPosition = transform.localPosition;
        mStartOffset = mPanel != null ? mPanel.clipOffset : Vector2.zero;
    }

    void Awake() { Init(); }

    /// <summary>Moves the content back to where it started and stops it.</summary>
    public void ResetPosition()
    {
        Init();
        currentMomentum = Vector3.zero;
        MoveRelative(mStartPosition - transform.localPosition);
        if (mPanel != null) mPanel.clipOffset = mStartOffset;
    }

    /// <summary>Moves the content by relative and the clipping region the other way, so the view stays.</summary>
    public void MoveRelative(Vector3 relative)
    {
        Init();
        transform.localPosition = transform.localPosition + relative;
        if (mPanel != null)
        {
            Vector2 co = mPanel.clipOffset;
            co.x -= relative.x;
            co.y -= relative.y;
            mPanel.clipOffset = co;
        }
    }

    /// <summary>A drag of delta pixels (from a UIDragScrollView) moves the content along the allowed axes.</summary>
    public void Drag(Vector2 delta)
    {
        currentMomentum = Vector3.zero;
        MoveRelative(new Vector3(movement == Movement.Vertical ? 0f : delta.x, movement == Movement.Horizontal ? 0f : delta.y, 0f));
    }

    void LateUpdate()
    {
        if (currentMomentum.sqrMagnitude < 0.0001f)
        {
            currentMomentum = Vector3.zero;
            return;
        }
        float dt = Mathf.Min(Time.unscaledDeltaTime, 1f);
        MoveRelative(currentMomentum * dt);
        currentMomentum = currentMomentum * Mathf.Exp(-momentumDamping * dt);
    }
}
