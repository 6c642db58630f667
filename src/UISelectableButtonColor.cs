/// <summary>
/// Button color component that can be held in a selected state: setting selected stores the flag
/// and calls the base press handler directly, past the guard, so selecting applies the pressed
/// color and deselecting releases it. While selected, the drag, hover, press and select overrides
/// return early, so the pressed color stays until deselected.
/// </summary>
public class UISelectableButtonColor : UIButtonColor, IUISelectable<UISelectableButtonColor>
{
    protected bool _selected = false;

    public bool selected
    {
        get
        {
            return _selected;
        }
        set
        {
            _selected = value;
            base.OnPress(value);
        }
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
}
