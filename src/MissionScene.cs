/*
 * Mission scene asset. UniqueKey joins the scene and checkpoint names with an underscore, so
 * "Town" and "Gate" give "Town_Gate".
 */
using UnityEngine;
using UnityHelpers;

public class MissionScene : ScriptableObject {
	public string missionName;
	public string localizedNameKey;
	public string sceneName;
	public string checkpointName;
	public Task mainTask;

	public string UniqueKey {
		get {
			return sceneName + "_" + checkpointName;
		}
	}

	public string description;
	public string descriptionInMission;

	public string[] sendEventsOnMissionLoaded;
}
