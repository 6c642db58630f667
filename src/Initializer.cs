/*
 * On Awake, makes sure the timestamp and tutorial singletons exist and hands the tutorial missions
 * and set to the tutorial manager. It then destroys its own GameObject.
 */
using UnityEngine;
using Galnovia;
using UnityHelpers;

public class Initializer : MonoBehaviour {

	public ChallengeMission[] tutorialMissions;

	public ChallengeMissionSet tutorialSet;

	// Use this for initialization
	void Awake () {
		MonoSingleton<GetTimeStamp>.ProvideInstance();	
		MonoSingleton<TutorialManager>.ProvideInstance();
		MonoSingleton<TutorialManager>.instance.tutorialMissions = tutorialMissions;
		MonoSingleton<TutorialManager>.instance.tutorialSet = tutorialSet;
		Destroy(gameObject);
	}
}
