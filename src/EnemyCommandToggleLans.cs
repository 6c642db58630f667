/// <summary>
/// Toggles the lans representation. Used as command in WayPoint.
/// </summary>
[System.Serializable]
public class EnemyCommandToggleLans : EnemyCommand
{
	public EnemyCommandToggleLans()
	{
	}

	public static string CommandName()
	{
		return "ToggleLans";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

        // A boss plays its intro sound on every toggle, in either direction.
        if (enemy.boss)
        {
            enemy.BossIntroSound();
        }

        AnimationStateController animation = enemy.GetComponent<AnimationStateController>();

		// Switches between the lans action and a blank action, and any other current action is
		// replaced by lans.
		if (animation.stateAction.Equals ("lans")) {
			animation.stateAction = " ";
		} else {
			animation.stateAction = "lans";
		}

		isDone = true;
	}

	public override void FixedUpdate()
	{
	}
}
