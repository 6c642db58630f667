/*
 * Switches the store tab: on click, on enable, or both depending on its two flags, it dispatches
 * its configured tab type through the "OnTabChange" event.
 */
using UnityEngine;

public class ChangeFundsFilter : MonoBehaviour
{
    public PMPurchaseController.TabType tabType;
    public bool onEnable = false;
    public bool onClick = true;

    void OnClick()
    {
        if (onClick)
            ChangeTab(tabType);
    }

    void OnEnable()
    {
        if (onEnable)
            ChangeTab(tabType);
    }

    public static void ChangeTab(PMPurchaseController.TabType tabType)
    {
        Evt<PMPurchaseController.TabType>.Dispatch("OnTabChange", tabType);

    }
}
