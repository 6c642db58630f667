/*
 * Achievement reward that adds grenades to the player's stock, labelled with the amount followed
 * by " x". Claiming it sends no analytics event.
 */
using UnityEngine;

public class GrenadeAchievementTaskReward : TaskReward
{
	const string atlasIconName = "granade";
	int grenadesAmount;

	public GrenadeAchievementTaskReward(int grenadesAmount) : base(atlasIconName, grenadesAmount.ToString() + " x")
	{
		this.grenadesAmount = grenadesAmount;
	}

	public override void Claim(string reason)
	{
		UserPreferences.Grenades += this.grenadesAmount;
	}
}
