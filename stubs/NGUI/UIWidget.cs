// Stand-in for NGUI (UIWidget): keeps colour, alpha, depth, size, pivot and aspect settings; draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
    public float aspectRatio = 1f;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; mColor = c; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set { mPivot = value; }
    }

    /// <summary>Where the pivot lies within the rectangle: (0,0) bottom left, (1,1) top right.</summary>
    public Vector2 pivotOffset
    {
        get
        {
            int p = (int)mPivot;
            float x = (p % 3) * 0.5f;
            float y = 1f - (p / 3) * 0.5f;
            return new Vector2(x, y);
        }
    }

    /// <summary>The old per-widget relative size; a widget's size is its width and height, so this is one.</summary>
    public Vector2 relativeSize { get { return Vector2.one; } }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    public int width
    {
        get { return mWidth; }
        set { SetDimensions(value, keepAspectRatio == AspectRatioSource.BasedOnWidth ? Mathf.RoundToInt(value / aspectRatio) : mHeight); }
    }

    public int height
    {
        get { return mHeight; }
        set { SetDimensions(keepAspectRatio == AspectRatioSource.BasedOnHeight ? Mathf.RoundToInt(value * aspectRatio) : mWidth, value); }
    }

    public void SetDimensions(int w, int h)
    {
        mWidth = Mathf.Max(w, 0);
        mHeight = Mathf.Max(h, 0);
        if (keepAspectRatio == AspectRatioSource.Free && mHeight > 0) aspectRatio = (float)mWidth / mHeight;
    }

    /// <summary>
    /// The middles of the left, top, right and bottom edges, in world space or, given relativeTo, in
    /// that transform's local space.
    /// </summary>
    public Vector3[] GetSides(Transform relativeTo)
    {
        Vector2 po = pivotOffset;
        float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
        float x1 = x0 + mWidth, y1 = y0 + mHeight;
        float cx = (x0 + x1) * 0.5f, cy = (y0 + y1) * 0.5f;
        Vector3[] sides =
        {
            new Vector3(x0, cy, 0f),
            new Vector3(cx, y1, 0f),
            new Vector3(x1, cy, 0f),
            new Vector3(cx, y0, 0f),
        };
        Transform t = transform;
        for (int i = 0; i < 4; ++i)
        {
            sides[i] = t.TransformPoint(sides[i]);
            if (relativeTo != null) sides[i] = relativeTo.InverseTransformPoint(sides[i]);
        }
        return sides;
    }

    public virtual Material material { get; set; }

    public virtual Texture mainTexture
    {
        get { Material m = material; return m != null ? m.mainTexture : null; }
        set { }
    }

    /// <summary>Base widgets have no natural size: only the position is rounded to whole units.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        p.x = Mathf.Round(p.x);
        p.y = Mathf.Round(p.y);
        transform.localPosition = p;
    }

    public void MarkAsChanged() { }

    public void SetDirty() { }
}
