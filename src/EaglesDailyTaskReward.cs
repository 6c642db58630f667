/*
 * Gives eagles as a daily task reward. A claim reports the amount to analytics in the
 * hard-currency slot, with zero coins, and then adds the eagles to the hard-currency balance.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class EaglesDailyTaskReward : TaskReward
{
    private const string atlasIconName = "currency/HardCurrencyIconSmall";
    private int eaglesAmount;

    public int EaglesAmount { get { return eaglesAmount; } }

    public EaglesDailyTaskReward(int eaglesAmount) : base(atlasIconName, eaglesAmount.ToString())
    {
        this.eaglesAmount = eaglesAmount;
    }

    public override void Claim(string reason)
    {
        Evt<string, int, int>.Dispatch("GameAnalytics.DailyTaskRewardClaimed", reason, eaglesAmount, 0);
        UserPreferences.HardCurrency += eaglesAmount;
    }
}
