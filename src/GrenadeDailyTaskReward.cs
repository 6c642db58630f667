using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Gives grenades as a reward, labeled with an x before the count, for example x3.
/// </summary>
public class GrenadeDailyTaskReward : TaskReward
{
    private const string atlasIconName = "granade_small";
    private int grenadesAmount;

    public GrenadeDailyTaskReward(int grenadesAmount) : base(atlasIconName, "x" + grenadesAmount)
    {
        this.grenadesAmount = grenadesAmount;
    }

    public override void Claim(string reason)
    {
        // Unlike the currency rewards, this claim sends no analytics event and only adds the
        // grenades.
        UserPreferences.Grenades += grenadesAmount;
    }
}
