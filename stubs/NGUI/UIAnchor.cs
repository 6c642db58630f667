// Stand-in for NGUI (UIAnchor): the state an anchor keeps, for the game's own anchor subclass.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    public Camera uiCamera = null;
    public Vector2 relativeOffset = Vector2.zero;
    public bool runOnlyOnce = false;

    protected Transform mTrans;
    protected Animation mAnim;
    protected Rect mRect = new Rect();
    protected UIRoot mRoot;

    protected virtual void Awake()
    {
        mTrans = transform;
        mAnim = GetComponent<Animation>();
        mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
    }
}
