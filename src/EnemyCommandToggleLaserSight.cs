/// <summary>
/// Toggles the enemy's laser sight.
/// </summary>
[System.Serializable]
public class EnemyCommandToggleLaserSight : EnemyCommand
{
	public EnemyCommandToggleLaserSight()
	{
	}
		
	public override bool cloneable
	{
		get { return true; }
	}

	public static string CommandName()
	{
		return "ToggleLaserSight";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandToggleLaserSight).clone = true;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		// Done is set before the lookup, so the command ends at once whether or not a laser sight
		// exists.
		isDone = true;

		// Only the first LaserSight found in the enemy's hierarchy is affected, and its
		// LineRenderer visibility is inverted.
		var laserSight = enemy.GetComponentInChildren<LaserSight>();
		if(laserSight != null)
		{
			var lineRenderer = laserSight.GetComponent<UnityEngine.LineRenderer>();
			lineRenderer.enabled = !lineRenderer.enabled;
		}
	}

	/// <summary>
	/// Zero because the toggle is instant.
	/// </summary>
	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		return 0;
	}

	public override void FixedUpdate()
	{
	}
}
