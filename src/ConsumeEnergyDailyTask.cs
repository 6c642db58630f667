/// <summary>
/// Counts energy consumption toward a daily goal. While the task is registered, each EnergyConsumed
/// event adds one to the persisted step.
/// </summary>
public class ConsumeEnergyDailyTask : DailyTask
{
    public override string CurrentStepPrefsKey { get { return "DailyTask_" + GetType().Name + Id + StepsToComplete; } }
    public override string IsClaimedPrefsKey { get { return "DailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete; } }

    public ConsumeEnergyDailyTask(int id, TaskReward reward, int energyToConsume = 1) : base(id, reward, null)
    {
        StepsToComplete = energyToConsume;
        Description = string.Format(Localization.Get("dailyTaskEnergy"), energyToConsume);
    }

    public override void RegisterIncrementEvents()
    {
        Evt.Register("EnergyConsumed", OnEnergyConsumed);
    }

    public override void UnregisterIncrementEvents()
    {
        Evt.Unregister("EnergyConsumed", OnEnergyConsumed);
    }

    /// <summary>
    /// The event carries no amount, so each dispatch counts as exactly one unit of energy.
    /// </summary>
    private void OnEnergyConsumed()
    {
        CurrentStep++;
    }
}
