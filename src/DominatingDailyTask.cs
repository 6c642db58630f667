/*
 * A daily task that adds one step for each "ShowHeadshotRibbonAwesome" event while it is
 * registered. Its saved progress and claim flag use keys built from the type name, Id and required
 * count.
 */
using Galnovia;

public sealed class DominatingDailyTask : DailyTask
{
	public DominatingDailyTask(int id, TaskReward reward, int dominatingsNeeded = 1)
		: base(id, reward)
	{
		StepsToComplete = dominatingsNeeded;
		if (dominatingsNeeded > 1)
		{
			// A count above one uses the format string. A count of one or less, including zero,
			// uses the single-form text.
			Description = string.Format(Localization.Get("dailyTaskDominating"), dominatingsNeeded);
		}
		else
		{
			Description = Localization.Get("dailyTaskDominatingSingle");
		}
	}

	public override string CurrentStepPrefsKey
	{
		get
		{
			// With Id 3 and two steps the key is "DailyTask_DominatingDailyTask32". Changing the
			// required count therefore reads a different saved value.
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
		Evt.Register("ShowHeadshotRibbonAwesome", OnDominating);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("ShowHeadshotRibbonAwesome", OnDominating);
	}

	private void OnDominating()
	{
		CurrentStep++;
	}
}
