/*
 * Colours a map navigation button as selected or unselected whenever it is enabled, judged from
 * the map's current view.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrentButtonView : MonoBehaviour
{

	[SerializeField] Color selectedButtonColor;
    [SerializeField] Color selectedTextAndIconColor;
    [SerializeField] Color unselectedButtonColor;
    [SerializeField] Color unselectedTextAndIconColor;

    [SerializeField] UISprite buttonSprite;
    [SerializeField] UILabel textLabel;
    [SerializeField] UISprite iconSprite;

    [SerializeField] UIMapButton mapButton;
	
    void SetButtonColor()
    {
        // The button counts as selected when the current view is its own view, or when the current
        // view's parent is either its view or its starting view.
        if (UIMap.instance.CurrentView == mapButton.ViewName
            || UIMap.instance.CurrentViewParent == mapButton.ViewName
            || UIMap.instance.CurrentViewParent == mapButton.StartingViewName)
        {
            buttonSprite.color = selectedButtonColor;
            textLabel.color = selectedTextAndIconColor;
            iconSprite.color = selectedTextAndIconColor;
            buttonSprite.Invalidate(false);
        }
        else
        {
            buttonSprite.color = unselectedButtonColor;
            textLabel.color = unselectedTextAndIconColor;
            iconSprite.color = unselectedTextAndIconColor;
        }
    }

    void OnEnable()
    {
        // Colours are only set on enable, so a view change while the button stays enabled keeps
        // the previous colours.
        SetButtonColor();
    }

}
