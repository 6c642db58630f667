// Stand-in for NGUI (UITexture): keeps its texture and material; draws nothing.
using UnityEngine;

/// <summary>
/// Has no uvRect or draw type, unlike NGUI's UITexture; pixel-perfect uses the whole texture.
/// </summary>
public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;
    [SerializeField] Material mMat;

    public override Texture mainTexture
    {
        get { return mTexture != null ? mTexture : (mMat != null ? mMat.mainTexture : null); }
        set { mTexture = value; }
    }

    public override Material material
    {
        get { return mMat; }
        set { mMat = value; }
    }

    /// <summary>Takes the texture's own size.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        Texture tex = mainTexture;
        if (tex == null || tex.width <= 0 || tex.height <= 0) return;
        AspectRatioSource keep = keepAspectRatio;
        keepAspectRatio = AspectRatioSource.Free;
        SetDimensions(tex.width, tex.height);
        keepAspectRatio = keep;
    }
}
