/// <summary>
/// Unlocks the given achievement.
/// </summary>
[System.Serializable]
public class EnemyCommandUnlockAchievement : EnemyCommand
{
	public AchievementManager.AchievementKeys achievement;

	public EnemyCommandUnlockAchievement()
	{	
	}

	public static string CommandName()
	{
		// This command name contains a space, unlike the other command names shown.
		return "Unlock Achievement";
	}

	/// <summary>
	/// The clone gets the achievement key and the clone flag.
	/// </summary>
	protected override EnemyCommand InitClone(EnemyCommand other)
	{		
		(other as EnemyCommandUnlockAchievement).clone = true;
		(other as EnemyCommandUnlockAchievement).achievement = achievement;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		// The unlock happens on start with false as the second argument, and the command finishes
		// immediately.
		AchievementManager.UnlockAchievement (achievement, false);

		isDone = true;
	}

	public override void FixedUpdate()
	{
	}
}
