/*
 * Opens the Android store page held in androidUrl when the object receives OnClick.
 */
using UnityEngine;

public class OpenAppUrl : MonoBehaviour {
    private string androidUrl = "https://play.google.com/store/apps/details?id=APP_PACKAGE_ID&hl=en";
    private string iosUrl = "https://itunes.apple.com/app/idAPP_STORE_ID";

    void OnClick()
    {
        Application.OpenURL(androidUrl);
    }
}
