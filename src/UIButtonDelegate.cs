/*
 * Passes NGUI OnClick and OnDrag messages to handlers assigned from code. ClickButton runs the
 * click path, including the isEnabled check.
 */
using UnityEngine;

public class UIButtonDelegate : MonoBehaviour
{
    public UIDelegate onClickHandler;
    public UIDelegate onDragHandler;
    public bool isEnabled = true;

    void OnClick()
    {
        if (isEnabled && onClickHandler != null)
        {
            onClickHandler();
        }
    }

    void OnDrag()
    {
        // The drag handler depends on the component's enabled flag, not on isEnabled, so setting
        // isEnabled to false does not block drags.
        if (enabled && onDragHandler != null)
        {
            onDragHandler();
        }
    }

	public void ClickButton(){
		OnClick ();
	}

    public delegate void UIDelegate();

}
