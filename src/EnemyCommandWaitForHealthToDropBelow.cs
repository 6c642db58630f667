/// <summary>
/// Waits until the health of the enemy drops below a certain amount.
/// </summary>
[System.Serializable]
public class EnemyCommandWaitForHealthToDropBelow : EnemyCommand
{
    public float amount = 1;

    Enemy enemy;

    public EnemyCommandWaitForHealthToDropBelow()
    {
    }

	public override bool cloneable
	{
		get { return true; }
	}

	public static string CommandName()
    {
        return "WaitForHealthToDropBelow";
    }

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWaitForHealthToDropBelow).clone = true;
		(other as EnemyCommandWaitForHealthToDropBelow).amount = amount;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		this.enemy = enemy;
	}

	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		// A fixed 10-second estimate, since the real wait depends on when damage is taken.
		estimatedDuration = 10f;
		return estimatedDuration;
	}

	public override void FixedUpdate()
    {        
        // amount is compared with currentHp as a fraction of Hp, in floating point: with Hp 200
        // and amount 0.5 the command ends once currentHp falls below 100, and the default 1 ends
        // as soon as currentHp is below Hp.
        if (enemy.currentHp / (float)enemy.Hp < amount) {
            isDone = true;
        }
    }
}
