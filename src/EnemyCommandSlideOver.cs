/// <summary>
/// Moves the enemy on a straight line to the position of the next waypoint with slide over animation
/// </summary>
[System.Serializable]
public class EnemyCommandSlideOver : EnemyCommandWalk
{
	public static readonly float slideVelocity = 4f;

	private static UnityHelpers.MoveBy.EaseDelegate cfr;

	public EnemyCommandSlideOver ()
	{
	}

	public static new string CommandName()
	{
		return "SlideOver";
	}

	public override void StartCommand (Enemy enemy)
	{
		// reset override because we have a specific velocity
		targetOriginalVelocity = slideVelocity;
		targetVelocity = slideVelocity;
		targetMovingState = "slideOver";

		// The velocities and moving state are set before base.StartCommand, so the base walk setup
		// runs with the fixed slide speed of 4 and the slideOver state.
		base.StartCommand (enemy);
	}

	protected new void TranslateEnemyTo(UnityEngine.Vector3 point)
	{
		UnityEngine.Vector3 direction = point - target.transform.position;

		var easeMove = new UnityHelpers.MoveBy.EaseDelegate ((timeRate) => {
			return UnityEngine.Mathf.Sin(timeRate * 0.4f * UnityEngine.Mathf.PI);
		});
		// Move time is distance over speed: 8 units at targetVelocity 4 take 2 seconds, after
		// which setDone marks the command done.
		var move = new UnityHelpers.MoveBy (direction, direction.magnitude / targetVelocity);

		var setDone = new UnityHelpers.Call (() => {isDone = true;});

		var seq = new UnityHelpers.Sequence(move, setDone);
		seq.Start(target.gameObject);
	}

	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		WayPoint fromPoint = enemy.GetCurrentPoint (pointOffset);
		WayPoint toPoint = enemy.GetCurrentPoint (1 + pointOffset);

		// If either waypoint is missing, the previous estimatedDuration is returned unchanged;
		// otherwise points 6 units apart give 6 / 4 = 1.5 seconds.
		if (fromPoint != null && toPoint != null) {
			estimatedDuration = (toPoint.Position - fromPoint.Position).magnitude / slideVelocity;
		}

		return estimatedDuration;
	}
}
