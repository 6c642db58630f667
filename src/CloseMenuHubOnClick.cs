/*
 * Dispatches the menu hub close event when this object gets an OnClick message; listeners of that
 * event do the closing.
 */
using UnityEngine;

public class CloseMenuHubOnClick : MonoBehaviour
{
    void OnClick()
    {
        Evt.Dispatch(MenuHubController.CLOSE_HUB_EVENT_NAME);
    }
}
