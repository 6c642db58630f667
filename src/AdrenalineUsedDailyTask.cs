/// <summary>
/// Counts adrenaline items consumed toward a daily goal. The constructor sets the target and its
/// localized text. While the task is registered, each consumeItem event whose item key is
/// adrenaline adds one to the persisted step.
/// </summary>
public sealed class AdrenalineUsedDailyTask : DailyTask
{
    /// <summary>
    /// The type name, Id and target together form the key, so a task rebuilt with the same values
    /// finds its saved progress.
    /// </summary>
    public override string CurrentStepPrefsKey { get { return "DailyTask_" + GetType().Name + Id + StepsToComplete; } }
    public override string IsClaimedPrefsKey { get { return "DailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete; } }

    public AdrenalineUsedDailyTask(int id, TaskReward reward, int itemsToUse = 1) : base(id, reward, null)
    {
        StepsToComplete = itemsToUse;
        if (itemsToUse > 1)
            Description = string.Format(Localization.Get("dailyTaskUseAdrenaline"), itemsToUse);
        else
            Description = Localization.Get("dailyTaskUseAdrenalineSingle");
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
        if (item.itemKey == "adrenaline")
        {
            CurrentStep++;
        }
    }
}
