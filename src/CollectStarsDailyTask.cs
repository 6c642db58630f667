/// <summary>
/// Counts collected stars toward a daily goal. While the task is registered, each StarsCollected
/// event adds its reported amount to the persisted step.
/// </summary>
public sealed class CollectStarsDailyTask : DailyTask
{
    public override string CurrentStepPrefsKey { get { return "DailyTask_" + GetType().Name + Id + StepsToComplete; } }
    public override string IsClaimedPrefsKey { get { return "DailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete; } }

    public CollectStarsDailyTask(int id, TaskReward reward, int starsToCollect = 1) : base(id, reward, null)
    {
        StepsToComplete = starsToCollect;
        Description = string.Format(Localization.Get("dailyTaskCollectStars"), starsToCollect);
    }

    public override void RegisterIncrementEvents()
    {
        Evt<int>.Register("StarBonusManager.StarsCollected", OnStarsCollected);
    }

    public override void UnregisterIncrementEvents()
    {
        Evt<int>.Unregister("StarBonusManager.StarsCollected", OnStarsCollected);
    }

    private void OnStarsCollected(int amount)
    {
        // The event's whole amount is added at once, and the base setter clamps it: 18 of 20 plus
        // 5 stores 20.
        CurrentStep += amount;
    }
}
