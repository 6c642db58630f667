/*
 * Plays a countdown animation on a START_COUNTDOWN event and freezes or resumes it with the
 * mission pause event. When it finishes, it dispatches COUNTDOWN_FINISHED and deactivates itself.
 * Only shooting-range missions keep the object active.
 */
using System;
using UnityHelpers;
using UnityEngine;

public class HUDCountdown : MonoBehaviour {

	Animation _animation;
	int waveCompletedAnimHash;
	int nextWaveAnimHash;

	public struct Events
	{
		public const string START_COUNTDOWN = "HUDCountdown.START_COUNTDOWN";
		public const string COUNTDOWN_FINISHED = "HUDCountdown.COUNTDOWN_FINISHED";
	}

	void Start () {
		_animation = GetComponent<Animation>();

		// Other mission types deactivate the object here, but the listeners below are still
		// registered in this same Start.
		if(ChallengeBalance.instance.currentMission.missionType != ChallengeMission.Type.shootingRange){
			gameObject.SetActive(false);
		}


		EvtBase<EvtDelegate>.Register(HUDCountdown.Events.START_COUNTDOWN, OnStartCountdown);
		EvtBase<EvtDelegate<bool>>.Register("PlayerManager.MISSION_PAUSED", OnMissionPaused);

	}

	void OnMissionPaused(bool value){
		if(value){
			// A speed of 0 holds the current clip on its frame; a speed of 1 resumes normal
			// playback.
			_animation[_animation.clip.name].speed = 0;
		}
		else{
			_animation[_animation.clip.name].speed = 1;
		}
	}

	void OnStartCountdown () {
		_animation.Play();
	}

	void Evt_OnCountdownFinished(){
		Evt.Dispatch(HUDCountdown.Events.COUNTDOWN_FINISHED);
		gameObject.SetActive(false);
	}

	void OnDestroy(){
		EvtBase<EvtDelegate>.Unregister(HUDCountdown.Events.START_COUNTDOWN, OnStartCountdown);
		EvtBase<EvtDelegate<bool>>.Unregister("PlayerManager.MISSION_PAUSED", OnMissionPaused);
	}
}
