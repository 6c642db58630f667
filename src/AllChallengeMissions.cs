/*
 * Hands out PvP missions, which do not depend on the world, from one pool in a shuffled cycle.
 * Each mission is served once per round before any repeats. The mission-set and shooting-range
 * lists are plain serialized data read elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AllChallengeMissions : ScriptableObject
{
	public List<ChallengeMissionSet> missionSets = new List<ChallengeMissionSet>();
	public List<ShootingRangeMissionScene> ShootingRangeMissions = new List<ShootingRangeMissionScene>();

	[UnityEngine.Tooltip("PvP missions are worlds independent")]
	[SerializeField] private List<ChallengeMission> pvpMissions = new List<ChallengeMission>();

	/// <summary>
	/// Indices into pvpMissions still to hand out this round; GetPvPMission refills it once fewer
	/// than two remain.
	/// </summary>
	List<int> _pvpMissonsOrder = new List<int>();
	
	/// <summary>
	/// When fewer than two indices remain, keeps the leftover one at the front (a random one if the
	/// queue is empty) and queues the rest after it, shuffled. With four missions and [2] left, the
	/// queue becomes 2 followed by 0, 1, 3 in random order, and 2 is returned.
	/// </summary>
	public ChallengeMission GetPvPMission()
	{
		if (pvpMissions.Count > 0)
		{
			if (_pvpMissonsOrder.Count < 2)
			{
				int fiffirst = (_pvpMissonsOrder.Count == 0) ? Random.Range(0, pvpMissions.Count) : _pvpMissonsOrder[0];
				_pvpMissonsOrder.Clear();
				for (int i = 0; i < pvpMissions.Count; i++)
				{
					if (i == fiffirst)
						continue;
					_pvpMissonsOrder.Add(i);
					RandomizeElements(_pvpMissonsOrder);					
				}
				_pvpMissonsOrder.Insert(0, fiffirst);
			}
			int index = _pvpMissonsOrder[0];
			_pvpMissonsOrder.RemoveAt(0);
			return pvpMissions[index];
		}
		return null;
	}

	/// <summary>
	/// Shuffles in place by inserting each element at a random slot of a new list, then copying
	/// that list back.
	/// </summary>
	private void RandomizeElements<T>(List<T> elements)
	{
		var elementsCount = elements.Count;
		var randomized = new List<T>();
		for (var i = 0; i < elementsCount; ++i)
		{
			randomized.Insert(Random.Range(0, randomized.Count + 1), elements[i]);
		}
		elements.Clear();
		elements.AddRange(randomized);
	} 
}
