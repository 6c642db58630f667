/// <summary>
/// Tells StoryManager via MessageSystem to toggle decorations.
/// </summary>
[System.Serializable]
public class EnemyCommandToggleDecorations : EnemyCommand
{
	public string header;
	public string description;

	public EnemyCommandToggleDecorations()
	{
	}

	public static string CommandName()
	{
		return "ToggleDecorations";
	}

	/// <summary>
	/// The clone gets both localization keys and the clone flag.
	/// </summary>
	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandToggleDecorations).clone = true;
		(other as EnemyCommandToggleDecorations).header = header;
		(other as EnemyCommandToggleDecorations).description = description;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		// Header and description are used as localization keys, and their translated text is sent
		// with the ToggleEnemyDecoration event; the command ends without waiting for any listener.
		Evt<string, string>.Dispatch ("ToggleEnemyDecoration", Localization.Get(header), Localization.Get(description));

		isDone = true;
	}

	public override void FixedUpdate()
	{
	}
}
