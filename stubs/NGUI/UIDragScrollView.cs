// Stand-in for NGUI (UIDragScrollView): a drag on this object's collider moves its scroll view along the view's movement.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void OnDrag(Vector2 delta)
    {
        if (scrollView != null && enabled) scrollView.Drag(delta);
    }
}
