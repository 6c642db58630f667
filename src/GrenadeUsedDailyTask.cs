/*
 * A daily task that counts consumed gear items whose itemKey is exactly "grenade". It shares the
 * "consumeItem" event with other item tasks, and each task filters by its own key.
 */
using Galnovia;

public class GrenadeUsedDailyTask : DailyTask
{
	public GrenadeUsedDailyTask(int id, TaskReward reward, int itemsToUse = 1)
		: base(id, reward)
	{
		StepsToComplete = itemsToUse;
		// Only counts above one use the numbered format string. Any other count shows the
		// single-form text.
		if (itemsToUse > 1)
		{
			Description = string.Format(Localization.Get("dailyTaskUseGrenade"), itemsToUse);
		}
		else
		{
			Description = Localization.Get("dailyTaskUseGrenadeSingle");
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
		Evt<GearItem>.Register("consumeItem", OnItemConsumed);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt<GearItem>.Unregister("consumeItem", OnItemConsumed);
	}

	private void OnItemConsumed(GearItem item)
	{
		// Other consumed items, such as a "medkit", raise the same event but do not advance this
		// task.
		if (item.itemKey == "grenade")
		{
			CurrentStep++;
		}
	}
}
