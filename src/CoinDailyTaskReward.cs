/*
 * Gives coins as a daily task reward. The icon is the soft-currency sprite and the label is the
 * amount. A claim first reports the reason and the amount to analytics, with zero in the
 * hard-currency slot, and then adds the coins to the soft-currency balance.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class CoinDailyTaskReward : TaskReward
{
    private const string atlasIconName = "currency/SoftCurrencyIconSmall";
    private int coinsAmount;

    public int CoinsAmount { get { return coinsAmount; } }

    public CoinDailyTaskReward(int coinsAmount) : base(atlasIconName, coinsAmount.ToString())
    {
        this.coinsAmount = coinsAmount;
    }

    public override void Claim(string reason)
    {
        Evt<string, int, int>.Dispatch("GameAnalytics.DailyTaskRewardClaimed", reason, 0, coinsAmount);
        UserPreferences.SoftCurrency += coinsAmount;
    }
}
