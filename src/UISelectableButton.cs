/*
 * NGUI button that can be held in a selected state: while selected it ignores hover, press, drag
 * and select events, so its pressed or hover look stays. Each visual state also activates the one
 * matching label object out of up to four. Selection can follow a UIToggle at start and through
 * ToggeCallback, and is cleared on disable when deselectOnDisable is set.
 */
using UnityEngine;

public class UISelectableButton : UIButton, IUISelectable<UISelectableButton>
{
    public UILabel mNormalLabel;
    public UILabel hoverLabel;
    public UILabel pressedLabel;
    public UILabel disabledLabel;

    public bool deselectOnDisable;

    public bool onHover;

    protected bool _selected = false;

    public bool requireCollider = true;

    public bool selected {
        get {
            return _selected;
        }
        set {
            // The press or hover is sent before _selected is set because the overrides return
            // early once it is true; on deselect the flag is cleared first so OnSelect(false)
            // reaches the base class.
            if (value) {
                if (onHover) {
                    OnHover (value);
                } else {
                    OnPress (value);
                }
                
                _selected = value;
            } else {
                _selected = value;
                OnSelect (false);
            }
        }
    }

    public void SetSelected()
    {
        Select();

        // Forces the pressed look after Select, which with onHover set would have shown hover
        // instead.
        SetState(State.Pressed, false);
    }

    protected override void SetState(State state, bool immediate)
    {
        base.SetState(state, immediate);

        switch (state)
        {
            case State.Normal:
                SetLabel(mNormalLabel);
                break;
            case State.Hover:
                SetLabel(hoverLabel);
                break;
            case State.Pressed:
                SetLabel(pressedLabel);
                break;
            case State.Disabled:
                SetLabel(disabledLabel);
                break;
        }
    }

    protected void SetLabel(UILabel label)
    {
        // A state with no label assigned leaves the label objects as they are.
        if (label != null)
        {
            if (mNormalLabel != null)
            {
                NGUITools.SetActive(mNormalLabel.gameObject, mNormalLabel == label);
            }

            if (hoverLabel != null)
            {
                NGUITools.SetActive(hoverLabel.gameObject, hoverLabel == label);
            }

            if (pressedLabel != null)
            {
                NGUITools.SetActive(pressedLabel.gameObject, pressedLabel == label);
            }

            if (disabledLabel != null)
            {
                NGUITools.SetActive(disabledLabel.gameObject, disabledLabel == label);
            }
        }
    }

	public void Select()
	{
		selected = true;
	}

	public void Unselect()
	{
		selected = false;
	}

	public void ToggeCallback()
	{
		selected = GetComponent<UIToggle>().value;
	}

    // inibisce diverse funzioni UIButtonColor

    protected override void OnDragOut()
    {
        if (_selected)
        {
            return;
        }
        base.OnDragOut();
    }
    
    protected override void OnDragOver()
    {
        if (_selected)
        {
            return;
        }
        base.OnDragOver();
    }
    
    protected override void OnHover(bool isOver)
    {
        if (_selected)
        {
            return;
        }
        base.OnHover(isOver);
    }
    
    protected override void OnPress(bool isPressed)
    {
        if (_selected)
        {
            return;
        }
        base.OnPress(isPressed);
    }
    
    protected override void OnSelect(bool isSelected)
    {
        if (_selected)
        {
            return;
        }
        base.OnSelect(isSelected);
    }

    protected override void OnDisable() {
        if (deselectOnDisable) {
            selected = false;
            if (GetComponent<UIToggle>() != null) {
                UIToggle uiToggle = GetComponent<UIToggle>();
                // optionCanBeNone is raised briefly so the toggle can be switched off even when it
                // is the last option of its group, then restored.
                bool beSetback = uiToggle.optionCanBeNone;
                uiToggle.optionCanBeNone = true;
                uiToggle.value = false;
                uiToggle.optionCanBeNone = beSetback;
            }

            if (GetComponent<ToggleActivator>() != null)
				GetComponent<ToggleActivator>().OnToggle();
        }
        // A still-selected button skips the base OnDisable, keeping its state.
        if (_selected) {
            return;
        }
        base.OnDisable();
    }

	protected override void Start ()
	{
		base.Start ();

		UIToggle toggle = GetComponent<UIToggle>();

		if(toggle != null && toggle.value)
		{
			selected = true;
		}
	}

	public override bool isEnabled
	{
		get{
			// With requireCollider off, enabling follows the component's enabled flag instead of
			// the base property.
			if (requireCollider)
				return base.isEnabled;
			return enabled;
		}
		set{
			if (requireCollider)
				base.isEnabled = value;
			else
				enabled = value;
		}
	}
}
