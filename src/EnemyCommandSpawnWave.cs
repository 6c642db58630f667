/// <summary>
/// Tells SpawnController via MessageSystem to spawn a wave or call the incident according to the given flags. Also the criterion to spawn is needed.
/// </summary>
[System.Serializable]
public class EnemyCommandSpawnWave : EnemyCommand
{
	//With this every special wave event could be called
	public string specialWaveName;

	public EnemyCommandSpawnWave()
	{
	}

	public static string CommandName()
	{
		return "SpawnWave";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandSpawnWave).specialWaveName = specialWaveName;
		return other;
	}

	public override void StartCommand (Enemy enemy)
    {
        base.StartCommand(enemy);

		// An empty name dispatches nothing, but the command still completes.
		if (!string.IsNullOrEmpty (specialWaveName)) {
			// The event name must match the listener that spawns waves.
			Evt<string>.Dispatch ("SpawnWaveEvent", specialWaveName);
		}

        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
