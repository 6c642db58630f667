/*
 * When the tab opens, it starts sign-in if needed, waits for authentication, then downloads
 * achievement data and descriptions. Once both downloads finish, it calls Show on each collected
 * AchievementView. A loading circle covers the wait, and a failed sign-in replaces it with the
 * sign-in widget.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementsTab : MonoBehaviour
{
	[SerializeField]
	private GameObject SignInWidget;

	public GameObject LoadingCircle;

	private AchievementView[] views;
	
	private void Awake()
	{
		// GetComponentsInChildren without arguments skips inactive children, so only views active
		// at Awake are refreshed later.
		views = GetComponentsInChildren<AchievementView>();
	}

	private void OnEnable()
	{
		if (SignInWidget != null)
		{
			SignInWidget.SetActive(false);
		}

		LoadingCircle.SetActive(true);

		if (!SocialManager.IsSignedIn)
		{
			SocialManager.SignIn(OnSignIn, null, false);
		}
		
		// The coroutine starts whatever the sign-in result; after a failed sign-in it keeps
		// waiting on Social.localUser.authenticated.
		StartCoroutine(LoadAchievements());
	}

	private IEnumerator LoadAchievements()
	{
		yield return new WaitUntil(() => { return Social.localUser.authenticated; });
		
		// Both downloads start before the wait, so they run side by side.
		AchievementManager.DownloadAchievementsData();
		AchievementManager.DownloadAchievementsDescriptions();
		
		yield return new WaitWhile(() => { return AchievementManager.IsDownloadingAchievementsData || AchievementManager.IsDownloadingAchievementsDescriptions; });
		
		LoadingCircle.SetActive(false);

		if (SignInWidget != null)
		{
			SignInWidget.SetActive(false);
		}

		for (int i = 0; i < views.Length; i++)
		{
			views[i].Show();
		}
	}

	private void OnSignIn(bool success)
	{
		if (!success)
		{
			LoadingCircle.SetActive(false);

			if (SignInWidget != null)
			{
				SignInWidget.SetActive(true);
			}
		}
	}
}
