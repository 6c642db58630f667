/*
 * At Start, deactivates its GameObject when the mission at missionIndex in the given set is
 * locked.
 */
using UnityEngine;
public class DisableWhenMissionIsNotCompleted : MonoBehaviour
{

	public ChallengeMissionSet set;
	public int missionIndex;

	void Start () {
		if (set.missions[missionIndex].Locked) {
			gameObject.SetActive(false);
		}
	}
}
