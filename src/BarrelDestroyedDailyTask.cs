/// <summary>
/// Counts exploded barrels toward a daily goal. While the task is registered, each BarrelExploded
/// event adds one to the persisted step, which the base class stores and clamps to the target.
/// </summary>
public sealed class BarrelDestroyedDailyTask : DailyTask
{
    public override string CurrentStepPrefsKey { get { return "DailyTask_" + GetType().Name + Id + StepsToComplete; } }
    public override string IsClaimedPrefsKey { get { return "DailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete; } }

    public BarrelDestroyedDailyTask(int id, TaskReward reward, int barrelsToDestroy = 1) : base(id, reward, null)
    {
        StepsToComplete = barrelsToDestroy;
        // A target of one uses the singular text with no count, and larger targets format the
        // count into the text.
        if (barrelsToDestroy > 1)
            Description = string.Format(Localization.Get("dailyTaskDestroyBarrel"), barrelsToDestroy);
        else
            Description = Localization.Get("dailyTaskDestroyBarrelSingle");
    }

    public override void RegisterIncrementEvents()
    {
        Evt.Register("BarrelExploded", OnBarrelDestroyed);
    }

    public override void UnregisterIncrementEvents()
    {
        Evt.Unregister("BarrelExploded", OnBarrelDestroyed);
    }

    private void OnBarrelDestroyed()
    {
        CurrentStep++;
    }
}
