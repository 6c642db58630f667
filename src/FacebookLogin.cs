/*
 * On click, starts Facebook sign-in through the shared FacebookManager instance.
 */
using UnityEngine;

public class FacebookLogin : MonoBehaviour
{
    void OnClick()
    {
        FacebookManager.Instance.SignIn();
    }
}
