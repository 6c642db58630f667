/*
 * Shows a sign-in button for the platform's social service, hidden while the player is already
 * signed in, and signs in through SocialManager on click. A successful Firebase sign-in then
 * starts a data synchronization, and the social sign-in result opens a confirmation popup.
 */
using UnityEngine;
using Galnovia.dataSynchro;

/// <summary>
/// Handles connect button behaviour.
/// </summary>
public class SocialConnectButton : MonoBehaviour {

    [SerializeField]
    private UISprite icon;

    private const string gpgIconName = "gpg_icon";
    private const string gamecenterIcon = "gamecenter_icon";

    UIWidget widget;

    void Awake(){
        widget = GetComponent<UIWidget>();   
        // Android gets the Google Play Games icon, and every other platform gets the Game Center
        // one.
        icon.spriteName = Application.platform == RuntimePlatform.Android ? gpgIconName : gamecenterIcon;
    }

    void OnEnable(){
        // Visibility is checked only on enable, so a successful sign-in while the object stays
        // active leaves the alpha as it is.
        widget.alpha = SocialManager.IsSignedIn ? 0 : 1;
    }

    /// <summary>
    /// Method that will be called when SocialConnectButton is clicked.
    /// </summary>
    void OnClick(){
		// SocialManager answers both callbacks with false while a sign-in is already pending, and
		// with the current state when the player is already signed in.
		SocialManager.SignIn(OnSignedIn, OnFirebaseSignedIn);
    }

    void OnFirebaseSignedIn(bool success)
    {
        DDebug.LogError("------------ OnFirebaseSignedIn " + success, LogTags.defaultTag);
        // A failed Firebase sign-in only logs, so no synchronization starts.
        if(success)
        {
            Galnovia.dataSynchro.PersistentDataSynchro.instance.SynchronizeData(OnSynchronizeDataResult, 7);
        }
    }

    void OnSynchronizeDataResult(PersistentDataSynchro.SynchroResult result)
    {
        DDebug.LogError("------------ synchro data result" + result, LogTags.defaultTag);
    }

    /// <summary>
    /// Method that will be called after sign in with social network is tried.
    /// </summary>
    void OnSignedIn(bool signed){
        DDebug.Log ("---- result of sign in in is(SocialManager.SignIn)" + signed);
        if (signed) {
			PopupLoader.PopupDelegate<ConfirmMonit> showConfirmPopup = (confirmMonit) => {
				confirmMonit.Show(Localization.Get("signedIn"), Localization.Get("signInSuccessful"), true);
			};
			PopupLoader.Instance.GetPopup<ConfirmMonit>(showConfirmPopup);
		} else {
			// A failed sign-in hides the button by zeroing its alpha; it shows again on the next
			// enable while the player is still signed out.
			widget.alpha = 0;
			PopupLoader.PopupDelegate<ConfirmMonit> showConfirmPopup = (confirmMonit) => {
				confirmMonit.Show(Localization.Get("failedToSignIn"), Localization.Get("signInFailed"), true);
			};
			PopupLoader.Instance.GetPopup<ConfirmMonit>(showConfirmPopup);
        }
    }
}
