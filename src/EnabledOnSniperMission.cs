/*
 * On start, in a sniper mission only, sets the object's active state to enable.
 */
using UnityEngine;
using UnityHelpers;

public class EnabledOnSniperMission : MonoBehaviour {
	public bool enable = false;
	void Start(){
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.sniper)
		{
			gameObject.SetActive(enable);
		}
	}
}
