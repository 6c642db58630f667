using System.Collections;
using Facebook.Unity;
using UnityEngine;

public class FacebookLoginLogout : MonoBehaviour
{
    [SerializeField]
    private UILabel buttonText;

    private void OnEnable()
    {
        StartCoroutine(CheckIfLoggedIn());
    }

    //coroutine is a dirty solution for prvidng updates of fb login/logout, but apparently fb SDK does not fire event on log in/out
    private IEnumerator CheckIfLoggedIn()
    {
        while (true)
        {
            // Deactivating the object stops this coroutine; it restarts only when OnEnable runs
            // again.
            gameObject.SetActive(SocialManager.IsSignedIn);
            buttonText.text = Localization.Get(FB.IsLoggedIn ? "facebookLogout" : "facebookLogin");
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Toggles: logs out when logged in, otherwise starts sign-in.
    /// </summary>
    private void OnClick()
    {
        if(FB.IsLoggedIn)
        {
            FB.LogOut();
        }
        else
        {
            FacebookManager.Instance.SignIn();
        }
    }
}
