/*
 * A daily task that counts consumed gear items whose itemKey is exactly "medkit". It listens to
 * the same "consumeItem" event as the grenade task.
 */
using Galnovia;

public class MedkitUsedDailyTask : DailyTask
{
	public MedkitUsedDailyTask(int id, TaskReward reward, int itemsToUse = 1)
		: base(id, reward)
	{
		StepsToComplete = itemsToUse;
		// Counts above one go through the numbered format. Otherwise the single-form text is used.
		if (itemsToUse > 1)
		{
			Description = string.Format(Localization.Get("dailyTaskUseMedkit"), itemsToUse);
		}
		else
		{
			Description = Localization.Get("dailyTaskUseMedkitSingle");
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
		// The comparison is an exact, case-sensitive string match on the item key.
		if (item.itemKey == "medkit")
		{
			CurrentStep++;
		}
	}
}
