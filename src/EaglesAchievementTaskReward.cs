/*
 * Achievement reward that adds a fixed hard-currency amount. It is shown with the small
 * hard-currency icon and reports the claim to analytics, with the amount passed as the middle
 * argument.
 */
using UnityEngine;

public class EaglesAchievementTaskReward : TaskReward
{
	const string atlasIconName = "currency/HardCurrencyIconSmall";

	public EaglesAchievementTaskReward(int eaglesAmount) : base(atlasIconName, eaglesAmount.ToString())
	{
		this.eaglesAmount = eaglesAmount;
	}

	int eaglesAmount;

    public int EaglesAmount { get { return eaglesAmount; } }

    public override void Claim(string reason)
	{
		Evt<string, int, int>.Dispatch("GameAnalytics.AchievementRewardClaimed", reason, eaglesAmount, 0);
		UserPreferences.HardCurrency += this.eaglesAmount;
	}
}
