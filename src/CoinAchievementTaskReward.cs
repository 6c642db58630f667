/*
 * Achievement reward that adds a fixed soft-currency amount. It is shown with the small
 * soft-currency icon and reports the claim to analytics, with the coins passed as the last
 * argument.
 */
using UnityEngine;

public class CoinAchievementTaskReward : TaskReward
{
	private const string atlasIconName = "currency/SoftCurrencyIconSmall";

	public CoinAchievementTaskReward(int coinsAmount) : base(atlasIconName, coinsAmount.ToString())
	{
		this.coinsAmount = coinsAmount;
	}

	private int coinsAmount;

    public int CoinsAmount { get { return coinsAmount; } }

    public override void Claim(string reason)
	{
		Evt<string, int, int>.Dispatch("GameAnalytics.AchievementRewardClaimed", reason, 0, coinsAmount);
		UserPreferences.SoftCurrency += this.coinsAmount;
	}
}
