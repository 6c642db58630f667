using System.Collections.Generic;

/// <summary>
/// Which world (mission set) and mission the mission map shows. The world follows the chosen set
/// unless a world button picked one (OverrideCurrentWorld); with nothing chosen it is the world of
/// the mission the player should play next.
/// </summary>
public static class ChallengeMissionSetSlot
{
	private static ChallengeMissionSet _currentSet;
	private static int _currentWorld = -1;

	/// <summary>
	/// Set when a world button picks the world, so choosing a set or mission doesn't move it.
	/// </summary>
	public static bool OverrideCurrentWorld;

	public static AllChallengeMissions AllSets
	{
		get { return UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions; }
	}

	public static ChallengeMission CurrentMission { get; set; }

	public static ChallengeMissionSet CurrentSet
	{
		get { return _currentSet; }
		set
		{
			_currentSet = value;
			if (!OverrideCurrentWorld)
			{
				int world = IndexOfSet(value);
				if (world >= 0)
				{
					_currentWorld = world;
				}
			}
		}
	}

	/// <summary>
	/// Index of the world in AllSets.missionSets.
	/// </summary>
	public static int CurrentWorld
	{
		get
		{
			int world = _currentWorld;
			if (world < 0)
			{
				// Nothing chosen yet: the world of the mission to play next, which moves on with
				// the player's progress.
				ChallengeMission mission = CurrentMission ?? ChallengeMissionSlot.CurrentMission;
				world = mission != null ? IndexOfSet(mission.missionSet) : -1;
			}
			return world < 0 ? 0 : world;
		}
		set { _currentWorld = value; }
	}

	private static int IndexOfSet(ChallengeMissionSet set)
	{
		if (set == null || AllSets == null)
		{
			return -1;
		}
		List<ChallengeMissionSet> sets = AllSets.missionSets;
		return sets != null ? sets.IndexOf(set) : -1;
	}
}
