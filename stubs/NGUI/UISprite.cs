// Stand-in for NGUI (UISprite): keeps its atlas, sprite name and fill; draws nothing.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;
    [SerializeField] float mFillAmount = 1f;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }

    public override Material material
    {
        get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
        set { }
    }

    /// <summary>Takes the sprite's own size from the atlas (scaled by its pixel size) when the atlas has it.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UISpriteData sd = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
        if (sd == null) return;
        int w = Mathf.RoundToInt(sd.width * mAtlas.pixelSize);
        int h = Mathf.RoundToInt(sd.height * mAtlas.pixelSize);
        if (w > 0 && h > 0)
        {
            AspectRatioSource keep = keepAspectRatio;
            keepAspectRatio = AspectRatioSource.Free;
            SetDimensions(w, h);
            keepAspectRatio = keep;
        }
    }
}
