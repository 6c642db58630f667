/*
 * Shows a share button that grants UserPreferences.FacebookShareEaglesAmount hard currency after a
 * successful share, at most once per day window. A click while the daily-challenge clock is synced
 * shares through FacebookManager. On success it adds the reward, hides the button and stores the
 * share time. Otherwise a no-internet popup is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityHelpers;
using Galnovia;

public class FacebookShare : MonoBehaviour
{
	public const string facebookUrl = "https://www.facebook.com/dialog/share?app_id=YOUR_FACEBOOK_APP_ID&display=popup&href=https://m.facebook.com/appcenter/major_gun&redirect_uri=https://www.facebook.com";
	public const string shareKey = "facebookShareLastTime";

    /// <summary>
    /// The button reappears only once server time exceeds the saved time by more than this: a share
    /// saved at 1000 shows the button again when serverTime passes 87400.
    /// </summary>
    private const int dayInSeconds = 86400;

	[SerializeField]
	private UIButtonDelegate shareButton;
	[SerializeField]
	private UILabel eagleAmount;

	private void Awake()
	{
        shareButton.onClickHandler = () =>
        {
            if (DailyChallengeController.isSync)
            {
                FacebookManager.Instance.Share(() => 
                {
                UserPreferences.HardCurrency += UserPreferences.FacebookShareEaglesAmount;
                shareButton.gameObject.SetActive(false);
                SaveShareTime();
                });
            }
            else
            {
                PopupLoader.PopupDelegate<ConfirmMonit> confirmMonitDelegate = (confirmMonit) =>
                {
                    confirmMonit.Show(Localization.Get("popupNoInternetHeader"), Localization.Get("popupNoInternetDsc"), false);
                };
                PopupLoader.Instance.GetPopup(confirmMonitDelegate);
            }
        };
	}

    void OnEnable()
    {
        shareButton.gameObject.SetActive(CheckShare());
        eagleAmount.text = " +     " + UserPreferences.FacebookShareEaglesAmount;
    }

	private static void SaveShareTime()
	{
		PersistentData.SetLong(shareKey, DailyChallengeController.isSync ? DailyChallengeController.serverTime: DailyChallengeController.localTime, false);
	}

	/// <summary>
	/// A missing key reads as 0, so a player who never shared sees the button.
	/// </summary>
	private static bool CheckShare()
	{
		return DailyChallengeController.serverTime - PersistentData.GetLong(shareKey, 0, PersistentData.StartTrackMode.notEncrypted) > dayInSeconds;
	}
}
