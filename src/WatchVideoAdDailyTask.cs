/*
 * A daily task that counts "AdvertPopup.videoAdWatched" events. It passes WatchVideo to the base
 * constructor as its action, and that action opens a rewarded advert.
 */
using Galnovia;

public class WatchVideoAdDailyTask : DailyTask
{
	public WatchVideoAdDailyTask(int id, TaskReward reward, int videosToWatch = 1)
		: base(id, reward, WatchVideo)
	{
		// Fewer than two videos, including zero, selects the singular "dailyTaskWatchAd" text. Two
		// or more format the count into "dailyTaskWatchAds".
		bool flag = videosToWatch < 2;
		StepsToComplete = videosToWatch;
		if (flag)
		{
			Description = Localization.Get("dailyTaskWatchAd");
		}
		else
		{
			Description = string.Format(Localization.Get("dailyTaskWatchAds"), videosToWatch);
		}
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
		Evt.Register("AdvertPopup.videoAdWatched", OnVideoAdWatched);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("AdvertPopup.videoAdWatched", OnVideoAdWatched);
	}

	private void OnVideoAdWatched()
	{
		CurrentStep++;
	}

	private static void WatchVideo()
	{
		PopupLoader.PopupDelegate<AdvertPopup> populateAdvert = delegate(AdvertPopup advert)
		{
			// The completion callback grants one hard-currency unit and reports an analytics bonus
			// of 1. Step progress does not come from here; it comes from the separate
			// videoAdWatched event.
			advert.Show(Adverts.Type.rewarded, "YOUR_REWARDED_AD_UNIT_ID", delegate
			{
				UserPreferences.HardCurrency++;
				Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "eaglesForVideoBonus", 0, 1);
			});
		};
		PopupLoader.Instance.GetPopup(populateAdvert);
	}
}
