// Stand-in for NGUI (UIImageButton): swaps its target sprite's name by hover, press and enabled state.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;
    public bool pixelSnap = false;

    /// <summary>Enabled when the component is and its collider (if it has one) is.</summary>
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            else enabled = value;
            UpdateImage();
        }
    }

    protected virtual void OnEnable()
    {
        if (target == null) target = GetComponentInChildren<UISprite>();
        UpdateImage();
    }

    protected void UpdateImage()
    {
        if (target == null) return;
        if (isEnabled) SetSprite(UICamera.IsHighlighted(gameObject) ? hoverSprite : normalSprite);
        else SetSprite(disabledSprite);
    }

    protected virtual void OnHover(bool isOver)
    {
        if (isEnabled && target != null) SetSprite(isOver ? hoverSprite : normalSprite);
    }

    protected virtual void OnPress(bool pressed)
    {
        if (pressed) SetSprite(pressedSprite);
        else UpdateImage();
    }

    protected void SetSprite(string sprite)
    {
        if (target == null || string.IsNullOrEmpty(sprite)) return;
        target.spriteName = sprite;
        if (pixelSnap) target.MakePixelPerfect();
    }
}
