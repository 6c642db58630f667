/// <summary>
/// Toggles HoldingRotationToCamera component which holds the Enemy from behaving when being rotated by the spline.
/// </summary>
[System.Serializable]
public class EnemyCommandToggleHoldingRotation : EnemyCommand
{
	/// <summary>
	/// Copied onto the component only when this command adds it.
	/// </summary>
	public bool forceRotate;

	public EnemyCommandToggleHoldingRotation()
	{
	}

	public static string CommandName()
	{
		return "ToggleHoldingRotation";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandToggleHoldingRotation).forceRotate = forceRotate;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		// Whether the component is present is the toggle: it is added with forceRotate when absent
		// and removed when present.
		if (enemy.GetComponent<HoldingRotationToCamera>() == null) {
			enemy.gameObject.AddComponent<HoldingRotationToCamera>();
			(enemy.GetComponent<HoldingRotationToCamera>()).forceRotate = forceRotate;
		} else {
			// Object.Destroy removes the component at the end of the frame, so a lookup later in
			// the same frame still finds it.
			UnityEngine.Object.Destroy (enemy.GetComponent<HoldingRotationToCamera>());
		}

		isDone = true;
	}

	public override void FixedUpdate()
	{
	}
}
