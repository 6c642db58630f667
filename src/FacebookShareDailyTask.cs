/*
 * A one-step task completed by a "GameAnalytics.FacebookShare" event. The static Share action is
 * passed to the base constructor for that base class to use.
 */
using Galnovia;
using UnityEngine;

public class FacebookShareDailyTask : DailyTask
{
	public FacebookShareDailyTask(int id, TaskReward reward)
		: base(id, reward, Share)
	{
		StepsToComplete = 1;
		Description = Localization.Get("dailyTaskFacebookShare");
	}

	public override string CurrentStepPrefsKey
	{
		get
		{
			return "DailyTask_" + string.Concat(GetType().Name, Id, StepsToComplete);
		}
	}

	public override string IsClaimedPrefsKey
	{
		get
		{
			return "DailyTask_IsClaimed_" + string.Concat(GetType().Name, Id, StepsToComplete);
		}
	}

	public override void RegisterIncrementEvents()
	{
		Evt<string, int>.Register("GameAnalytics.FacebookShare", OnShared);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt<string, int>.Unregister("GameAnalytics.FacebookShare", OnShared);
	}

	private void OnShared(string actionName, int eagles)
	{
		// Both event arguments are ignored, so any share event completes the step.
		CurrentStep++;
	}

	private static void Share()
	{
		// Sharing is attempted only while the controller reports isSync. Otherwise a no-internet
		// confirmation popup is shown instead.
		if (DailyChallengeController.isSync)
		{
			FacebookManager.Instance.Share(delegate
			{
				// The callback stores the share time. Because the outer branch already required
				// isSync, the server time is the value stored here.
				PersistentData.SetLong("facebookShareLastTime", DailyChallengeController.isSync ? DailyChallengeController.serverTime : DailyChallengeController.localTime);
			});
			return;
		}
		PopupLoader.PopupDelegate<ConfirmMonit> populateMonit = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get("popupNoInternetHeader"), Localization.Get("popupNoInternetDsc"), false);
		};
		PopupLoader.Instance.GetPopup(populateMonit);
	}
}
