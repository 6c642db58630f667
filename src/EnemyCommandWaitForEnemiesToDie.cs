/// <summary>
/// Waits until the given amount of enemies have died.
/// </summary>
[System.Serializable]
public class EnemyCommandWaitForEnemiesToDie : EnemyCommand
{
    public int amount = 1;

    private Enemy enemy;

    private int enemiesLeft;
    
    public EnemyCommandWaitForEnemiesToDie()
    {
    }

	public override bool cloneable
	{
		get { return true; }
	}

	public static string CommandName()
    {
        return "WaitEnemiesToDie";
    }

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWaitForEnemiesToDie).clone = true;
		(other as EnemyCommandWaitForEnemiesToDie).amount = amount;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		this.enemy = enemy;
		// Counted from this start: the kill count at which the wait ends.
		enemiesLeft = ScoreManager.Instance.KillCount + amount;
	}

	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		// The estimate counts one second per required kill.
		estimatedDuration = amount;
		return amount;
	}

	public override void FixedUpdate()
    {
        // Only kills made since this command started count.
        if (ScoreManager.Instance.KillCount >= enemiesLeft)
        {
			isDone = true;
        }
    }
}
