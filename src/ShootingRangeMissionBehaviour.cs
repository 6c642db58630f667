/*
 * Runs one shooting-range mission from its start event to the score upload. Until startEvent
 * arrives, the mission only listens for it and keeps its children hidden. Receiving it enables the
 * children, subscribes to shots, wave start events and the HUD countdown, then starts the
 * countdown with deadly weapons off. A highScore run ends when a MissionTimer countdown of
 * countdownDuration expires; a stopwatch run ends once lastWave reaches State.ended. Both then
 * send end events, post the score and force mission success. Waves read the mission type from the
 * static LastStartedMission.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class ShootingRangeMissionBehaviour : CustomMissionBehaviour {
	public string startEvent;
	public Type type;

	public List<string> sendEventsOnBegin;
	public List<string> sendEventsOnEnd;

	public static ShootingRangeMissionBehaviour LastStartedMission { get; private set; }
	public List<TargetPracticeHit> RecordedHits { get; private set; }

	public ShootingRangeWave lastWave;
	public float countdownDuration;

	[SerializeField]
	private ShootingRangeWave[] _AllWaves;
	[SerializeField]
	private bool _showFirstWaveRightAfterCountdown = true;
	private List<EvtDelegate> _allWavesStartHandlers;

	public enum Type {
		highScore,
		stopwatch
	}

	private void Awake() {
		RecordedHits = new List<TargetPracticeHit>();
		_allWavesStartHandlers = new List<EvtDelegate>();
		// startEvent is registered apart from the rest, so the mission can be started while its
		// other handlers are still unsubscribed.
		EvtBase<EvtDelegate>.Register(startEvent, OnStartEventReceived);
		EnableAllChildren(enable: false);
	}

	private void OnDestroy() {
		UnregisterEvents();
	}

	public override void InitializeBehaviour() { }
	public override void DestroyBehaviour() { }

    #region Event registration

    protected override void RegisterEvents() {
		base.RegisterEvents();
		EvtBase<EvtDelegate<float, GameObject, string>>.Register("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);

		for (int i = 0; i < _AllWaves.Length; i++) {
			// Each closure needs its own copy because a for-loop variable is shared by all
			// closures. Without it, every handler would see i equal to Length, and ShowWave would
			// ignore it.
			int currWaveIndex = i;
			EvtDelegate handler = delegate {
				// OnCountdownFinished already shows wave 0 when _showFirstWaveRightAfterCountdown
				// is set, so wave 0's own start event is ignored to avoid showing it twice.
				if (_showFirstWaveRightAfterCountdown && currWaveIndex == 0)
					return;

				ShowWave(currWaveIndex);
			};

			EvtBase<EvtDelegate>.Register(_AllWaves[i].startEvent, handler);

			// Handlers are stored in wave order, so UnregisterEvents can pass the same delegate
			// instance for _AllWaves[i].
			_allWavesStartHandlers.Add(handler);
		}

		EvtBase<EvtDelegate>.Register("HUDCountdown.COUNTDOWN_FINISHED", OnCountdownFinished);
	}

	protected override void UnregisterEvents() {
		// startEvent is always unsubscribed. The other handlers are removed only when
		// _eventsRegistered is set.
		EvtBase<EvtDelegate>.Unregister(startEvent, OnStartEventReceived);

		if (!_eventsRegistered)
			return;

		base.UnregisterEvents();
		EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);

		for (int i = 0; i < _AllWaves.Length; i++) {
			EvtBase<EvtDelegate>.Unregister(_AllWaves[i].startEvent, _allWavesStartHandlers[i]);
		}

		EvtBase<EvtDelegate>.Unregister("HUDCountdown.COUNTDOWN_FINISHED", OnCountdownFinished);
	}

	#endregion


	private void OnStartEventReceived() {
		LastStartedMission = this;

		// A repeated start event stops any running run coroutine, and the _eventsRegistered guard
		// keeps the handlers from being added twice.
		StopAllCoroutines();
		EnableAllChildren();

		if (!_eventsRegistered)
			RegisterEvents();
		SendStartEvents();

		//Disable taking damage while waiting for countdown
		Evt<bool>.Dispatch("PlayerWeapon.DeadlyWeaponsEnabled", false);

		Evt.Dispatch("HUDCountdown.START_COUNTDOWN");
	}

	private void ShowWave(int waveIndex) {
		if (waveIndex >= _AllWaves.Length) {
			return;
		}
		_AllWaves[waveIndex++].ShowWave();
	}

	private void OnCountdownFinished() {
		//Enable taking damage again
		Evt<bool>.Dispatch("PlayerWeapon.DeadlyWeaponsEnabled", true);

		switch (type) {
		case Type.highScore:
			StartCoroutine(HighscoreRun());
			break;
		case Type.stopwatch:
			StartCoroutine(StopwatchRun());
			break;
		}

		if (_showFirstWaveRightAfterCountdown)
			ShowWave(0);
	}


	private System.Collections.IEnumerator HighscoreRun() {
		Evt.Dispatch("MissionTimer.enable");
		Evt.Dispatch("ShootingRangeScore.enable");
		Evt.Dispatch("ShootingRangeScoreIndicator.enable");

		// MissionTimer calls this callback when the countdown ends.
		Evt<float, System.Action>.Dispatch("MissionTimer.startCountdown", countdownDuration, () => {
			StartCoroutine(OnCountdownEnded());
		});

		yield return null;
	}

	private System.Collections.IEnumerator StopwatchRun() {
		Evt.Dispatch("MissionTimer.enable");
		Evt.Dispatch("MissionTimer.startTimer");

		// lastWave must be assigned to the wave that finishes the run; the mission ends in the
		// frame its state becomes ended.
		yield return new WaitUntil(() => lastWave.CurrentState == ShootingRangeWave.State.ended);

		OnMissionEnded();
	}

	private void SendStartEvents() {
		for (int i = 0; i < sendEventsOnBegin.Count; i++) {
			Evt.Dispatch(sendEventsOnBegin[i]);
		}
	}

	private void SendEndEvents() {
		for (int i = 0; i < sendEventsOnEnd.Count; i++) {
			Evt.Dispatch(sendEventsOnEnd[i]);
		}
	}

	private void EnableAllChildren(bool enable = true) {
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(enable);
		}
	}

	private void OnMissionEnded() {
		SendEndEvents();
		PostLeaderboardScore();

		Evt.Dispatch("MissionTimer.stopTimer");

		MonoSingleton<ChallengeBalance>.instance.ForceMissionSuccess();
	}


	protected virtual void OnTargetShot(float points, GameObject target, string shooterID) {
		var board = target.GetComponent<AnimatedTargetBoard>();
		if (board != null && board.hit != null) {
			RecordedHits.Add(board.hit);
		}
	}

	private void PostLeaderboardScore() {
		if (PlayShootingRangeScreen.Playtest) {
			return;
		}

		int score = 0;
		if (type == Type.highScore) {
			score = Mathf.RoundToInt(ShootingRangeScore.ActiveInstance.Score);
		}
		else {
			// Stopwatch runs submit the timer value times 1000, rounded, so a Time of 12.3456 is
			// stored as 12346.
			score = Mathf.RoundToInt(MissionTimer.ActiveInstance.Time * 1000);
		}

		FirebaseDbNodes.LeaderboardScore submit = new FirebaseDbNodes.LeaderboardScore {
			userId = FirebaseManager.Instance.UserId,
			score = score,
			name = FirebaseManager.Instance.Username,
			weapon = EquipmentManager.Instance.GetSecondaryWeapon().gearName,
			skin = PersistentDataAccessors.GetEquippedSkin(EquipmentManager.Instance.GetSecondaryWeapon().itemKey),
			rank = UserPreferences.UserRank,
			type = PlayShootingRangeScreen.SelectedMission.missionType == ShootingRangeMissionScene.ShootingRangeMissionType.byPoints ? "points" : "time"
		};

		// Only the daily and weekly challenge modes save the score. In any other mode the entry is
		// built but not submitted.
		if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.dailyChallenge) {
			FirebaseManager.Instance.Db.SaveShootingRangeDailyLeadeboardScore(submit, PlayShootingRangeScreen.SelectedMission.missionStartedDate);
		}
		else if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.weeklyChallenge) {
			FirebaseManager.Instance.Db.SaveShootingRangeWeeklyLeadeboardScore(submit, PlayShootingRangeScreen.SelectedMission.missionStartedDate);
		}
	}

	private System.Collections.IEnumerator OnCountdownEnded() {
		// Zoom, shooting and weapon pose are reset first. The 0.75 s wait then delays the end
		// events and the score upload.
		MonoSingleton<PlayerManager>.instance.playerWeapon.SetZoomMode(false);
		MonoSingleton<PlayerManager>.instance.playerWeapon.ShootingEnabled = false;
		MonoSingleton<PlayerManager>.instance.playerWeapon.SetIdle();
		yield return new WaitForSeconds(0.75f);

		OnMissionEnded();
	}
}
