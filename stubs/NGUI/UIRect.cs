// Stand-in for NGUI (UIRect): base of widgets and panels with alpha and four anchor points that are kept, not laid out.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public Transform target;
        public float relative = 0f;
        public int absolute = 0;
        [System.NonSerialized] public UIRect rect;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    public Transform cachedTransform { get { return transform; } }

    /// <summary>The nearest UIRect on a parent object, or null.</summary>
    public UIRect parent
    {
        get
        {
            Transform p = transform.parent;
            return p != null ? NGUITools.FindInParents<UIRect>(p.gameObject) : null;
        }
    }

    public void SetAnchor(GameObject go)
    {
        SetAnchor(go != null ? go.transform : null);
    }

    /// <summary>Points all four anchors at t (null clears them), spanning its whole rectangle.</summary>
    public void SetAnchor(Transform t)
    {
        SetOne(ref leftAnchor, t, 0f);
        SetOne(ref rightAnchor, t, 1f);
        SetOne(ref bottomAnchor, t, 0f);
        SetOne(ref topAnchor, t, 1f);
        ResetAnchors(false);
    }

    static void SetOne(ref AnchorPoint ap, Transform t, float relative)
    {
        if (ap == null) ap = new AnchorPoint();
        ap.target = t;
        ap.relative = relative;
        ap.absolute = 0;
    }

    /// <summary>Looks up the rectangle each anchor target carries again.</summary>
    public void ResetAnchors(bool update = false)
    {
        ResetOne(leftAnchor);
        ResetOne(rightAnchor);
        ResetOne(bottomAnchor);
        ResetOne(topAnchor);
        if (update) UpdateAnchors();
    }

    static void ResetOne(AnchorPoint ap)
    {
        if (ap != null) ap.rect = ap.target != null ? ap.target.GetComponent<UIRect>() : null;
    }

    /// <summary>Nothing is laid out here: the anchors are kept as set.</summary>
    public void UpdateAnchors() { }

    public virtual void Invalidate(bool includeChildren) { }
}
