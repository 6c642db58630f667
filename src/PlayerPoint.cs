/*
 * A waypoint asset on a PlayerPath that holds movement, rotation and shooting flags plus the enemy
 * wave to play at that point. Its position is stored relative to the owning path, a wave set is
 * collapsed to one random wave when the path wakes, and pausing is forwarded to that wave.
 */
using UnityEngine;

public class PlayerPoint : ScriptableObject
{
	public LeanTweenType ease;
	public LeanTweenType rotationEase;
	public bool rotationEnabled;
	public bool shootingEnabled;
	public bool moveToNextPoint;
	public bool waitForPreviousWave;
	public bool removePreviousWave;
	public bool startingPoint;
	public bool nativeSpeed;
    public bool cutScene;
    public bool noBump;
    public bool waveStartSound;

    public PlayerPath container;
	public bool dontLimitRotationSpeed;

	public Vector3 position = Vector3.zero;

	public Quaternion rotation = Quaternion.identity;

    public bool positionAchieved;

	public bool reloadingEnabled = true;
	public float velocityToNext = 2.0f;
	public string checkpointName = string.Empty;

	public EnemyWaveSet enemyWaveSet;
	public EnemyWave enemyWave;

    /// <summary>
    /// Stored as an offset from the container when one is set: with the container at (10,0,0),
    /// setting (12,0,0) stores (2,0,0) and reading gives (12,0,0) again, so moving the path moves
    /// its points.
    /// </summary>
    public Vector3 Position 
    {
        set
        {
            if (container == null)
            {
                position = value;
            }
            else
            {
                position = value - container.gameObject.transform.position;
            }
        }
        get
        {
            if (container == null)
            {
                return position;
            }
            else
            {
                return container.gameObject.transform.position + position;
            }
        }
    }

    public void Destroy()
    {
		// Destroys the owned wave objects before the asset itself; the container is only unlinked,
		// not destroyed.
		container = null;
		
		if (enemyWaveSet)
		{
			enemyWaveSet.Destroy();
			enemyWaveSet = null;
		}
		
		if (enemyWave)
		{
			enemyWave.Destroy();
			enemyWave = null;
		}
		
		Destroy(this);
    }

	public void Init()
	{
	}

	//called from playerPath on Awake to spawn random wave
	public void AwakeWaveSet()
	{
		if (enemyWaveSet != null && enemyWaveSet._waves != null && enemyWaveSet._waves.Count > 0)
		{
			// The integer Range excludes its upper bound, so any index of the list can be picked;
			// clearing the set keeps the chosen wave fixed if this runs again.
			var i = Random.Range(0, enemyWaveSet._waves.Count);

			enemyWave = enemyWaveSet._waves[i];
			enemyWaveSet = null;
		}
	}
	
	public PlayerPoint SetValues(Vector3 pos, float rot)
	{
		Position = pos;
		// rot is a Y-axis angle in degrees; returning this allows chained calls.
		rotation = Quaternion.Euler(new Vector3(0, rot, 0));

		return this;
	}
	
	private int pause;
	
	public void Pause()
	{
		// A counter, so nested pauses need matching resumes.
		pause++;
		if (enemyWave != null)
		{
			enemyWave.Pause();
		}
	}
	
	public void Resume()
	{
		pause--;
		if (enemyWave != null)
		{
			enemyWave.Resume();
		}
	}

	public PlayerPoint Copy()
	{
		// The container, wave and wave set are copied as references, so the copy shares those
		// objects with this point.
		var copy = CreateInstance<PlayerPoint>();
		copy.position = position;
		copy.rotation = rotation;
		copy.ease = ease;
		copy.rotationEase = rotationEase;
		copy.rotationEnabled = rotationEnabled;
		copy.shootingEnabled = shootingEnabled;
		copy.moveToNextPoint = moveToNextPoint;
		copy.waitForPreviousWave = waitForPreviousWave;
		copy.removePreviousWave = removePreviousWave;
		copy.reloadingEnabled = reloadingEnabled;
		copy.startingPoint = startingPoint;
		copy.velocityToNext = velocityToNext;
		copy.nativeSpeed = nativeSpeed;
		copy.cutScene = cutScene;
		copy.waveStartSound = waveStartSound;
		copy.checkpointName = checkpointName;
		copy.container = container;
		copy.enemyWave = enemyWave;
		copy.enemyWaveSet = enemyWaveSet;
		return copy;
	}
}
