/// <summary>
/// Toggles the sniper scope flashing of the enemy.
/// </summary>
[System.Serializable]
public class EnemyCommandToggleSniperScopeFlashing : EnemyCommand
{
	public EnemyCommandToggleSniperScopeFlashing()
	{
	}
		
	public override bool cloneable
	{
		get { return true; }
	}

	public static string CommandName()
	{
		return "ToggleSniperScopeFlashing";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandToggleSniperScopeFlashing).clone = true;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		// The command is marked done before toggling, so it never waits on the flashing.
		isDone = true;

		// Only the first SniperScopeFlashingController in the enemy's hierarchy is toggled, so
		// running the command twice turns the flashing back.
		var sniperScopeFlashingController = enemy.GetComponentInChildren<SniperScopeFlashingController> ();
		sniperScopeFlashingController.ToggleFlashing ();
	}

	/// <summary>
	/// Zero, as the toggle completes in StartCommand.
	/// </summary>
	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		return 0;
	}

	public override void FixedUpdate()
	{
	}
}
