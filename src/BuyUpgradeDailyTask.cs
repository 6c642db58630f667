/// <summary>
/// Counts item upgrades bought toward a daily goal. While the task is registered, each
/// UserUpgradeItem event adds one step to the persisted progress, and the base class handles
/// clamping and completion.
/// </summary>
public sealed class BuyUpgradeDailyTask : DailyTask
{
    public override string CurrentStepPrefsKey { get { return "DailyTask_" + GetType().Name + Id + StepsToComplete; } }
    public override string IsClaimedPrefsKey { get { return "DailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete; } }

    public BuyUpgradeDailyTask(int id, TaskReward reward, int upgradesToBuy = 1) : base(id, reward, null)
    {
        StepsToComplete = upgradesToBuy;
        // A target of one takes the singular text, and anything larger formats the count into the
        // plural text.
        if (upgradesToBuy > 1)
            Description = string.Format(Localization.Get("dailyTaskBuyUpgrade"), upgradesToBuy);
        else
            Description = Localization.Get("dailyTaskBuySingleUpgrade");
    }

    public override void RegisterIncrementEvents()
    {
        Evt<GearItem, string, GearItemUpgrade, int>.Register("UserUpgradeItem", OnWeaponUpgraded);
    }

    public override void UnregisterIncrementEvents()
    {
        Evt<GearItem, string, GearItemUpgrade, int>.Unregister("UserUpgradeItem", OnWeaponUpgraded);
    }

    /// <summary>
    /// Each upgrade event counts as one step, whatever item, upgrade name or level it carries.
    /// </summary>
    private void OnWeaponUpgraded(GearItem item, string name, GearItemUpgrade upgrade, int upgradeLevel)
    {
        CurrentStep++;
    }
}
