/*
 * Controls one wave of target boards in a shooting-range mission. Awake collects boards under the
 * child objects named Dynamic and Static and computes how many hits end the wave. ShowWave
 * subscribes to shot events and starts ShowTargets, which raises dynamic boards a few at a time.
 * OnTargetShot decrements currentlyVisibleTargets and targetsToTakeDown, and the coroutine's waits
 * depend on them. When targetsToTakeDown reaches zero, the wave sends its end events, sets
 * CurrentState to ended (the stopwatch mission waits for this) and dispatches
 * ForceFinishEnemyWave.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class ShootingRangeWave : MonoBehaviour {
	public const string willHitLastTargetEvent = "ShootingRangeWave.willHitLastTargetEvent";
	
	public enum State {
		waiting,
		started,
		ended
	}

	public bool shuffleTargets = false;
	public State CurrentState { get; private set; }

	public int amountOfSimultaneousTargets = 1;
	public string hideEvent;
	public string startEvent;

	public int dynamicTargetsToTakeDown;

	public List<string> sendEventsOnBegin;
	public List<string> sendEventsOnEnd;

	private List<AnimatedTargetBoard> dynamicTargets;
	private List<AnimatedTargetBoard> staticTargets;

	private AnimatedTargetBoard lastDynamicTarget = null;

	private int currentlyVisibleTargets;
	private int targetsToTakeDown;

	private bool HasDynamicTargets { get { return dynamicTargets != null && dynamicTargets.Count > 0; } }
	private bool HasStaticTargets { get { return staticTargets != null && staticTargets.Count > 0;  } }

	void Awake() {
		FillTargets();

		RegisterEvents();

		CurrentState = State.waiting;

		// The goal is dynamicTargetsToTakeDown plus one hit per static board; 6 and 2 static
		// boards give 8. It is computed only here, not in ShowWave.
		targetsToTakeDown = 0;

		if (HasDynamicTargets) {
			targetsToTakeDown += dynamicTargetsToTakeDown;

			if (shuffleTargets)
				Shuffle();

			//Disable automatic Show in OnEnable
			for (int i = 0; i < dynamicTargets.Count; i++) {
				dynamicTargets[i].showOnStart = false;
			}
		}

		if (HasStaticTargets) {
			targetsToTakeDown += staticTargets.Count;

			//Enable automatic Show in OnEnable
			for (int i = 0; i < staticTargets.Count; i++) {
				staticTargets[i].showOnStart = true;
			}
		}
	}

	private void OnDestroy() {
		UnregisterEvents();
	}

    #region Event registration

    protected void RegisterEvents() {
		if (!string.IsNullOrEmpty(hideEvent)) {
			EvtBase<EvtDelegate>.Register(hideEvent, OnHideEventReceived);
		}
	}

	protected void UnregisterEvents() {
		EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);
		EvtBase<EvtDelegate<AbstractTargetBoard>>.Unregister("AbstractTargetBoard.WILL_BE_TARGET_SHOT", OnTargetWillBeShot);

		if (!string.IsNullOrEmpty(hideEvent)) {
			EvtBase<EvtDelegate>.Unregister(hideEvent, OnHideEventReceived);
		}
	}

	#endregion


	protected virtual void OnTargetShot(float points, UnityEngine.GameObject target, string shooterID) {
		var board = target.GetComponent<AnimatedTargetBoard>();
		// Every wave receives the same broadcast shot event, so only boards in this wave's lists
		// are counted.
		if ((HasDynamicTargets && dynamicTargets.Contains(board))
			|| (HasStaticTargets && staticTargets.Contains(board))) {

			// In high-score runs, only a hit worth at least the board's MaxScore plays the taunt,
			// with true. Stopwatch runs play it with false on every counted hit.
			if (ShootingRangeMissionBehaviour.LastStartedMission.type == ShootingRangeMissionBehaviour.Type.highScore) {
				if (points >= board.MaxScore) {
					MonoSingleton<PlayerManager>.instance.playerWeapon.PlayerTargetBoardTauntSound(true);
				}
			}
			else {
				MonoSingleton<PlayerManager>.instance.playerWeapon.PlayerTargetBoardTauntSound(false);
			}

			currentlyVisibleTargets--;
			targetsToTakeDown--;
		}
	}

	protected virtual void OnTargetWillBeShot(AbstractTargetBoard target) {
		var currMission = ShootingRangeMissionBehaviour.LastStartedMission;
		if (currMission.type == ShootingRangeMissionBehaviour.Type.stopwatch) {

			var animatedBoard = target.GetComponent<AnimatedTargetBoard>();
			// Fires just before the final hit of the last wave in a stopwatch run: the board must
			// be up and at most one hit may remain.
			if (currMission.lastWave == this && animatedBoard.CanShootDown && targetsToTakeDown <= 1) {
				Evt<AbstractTargetBoard>.Dispatch(willHitLastTargetEvent, target);
			}
		}
	}

	private void OnHideEventReceived() {
		// Unregistering makes the hide a one-shot action. Coroutines stop and the counters are
		// zeroed, so ShowTargets never reaches its end and CurrentState is not set to ended.
		EvtBase<EvtDelegate>.Unregister(hideEvent, OnHideEventReceived);

		StopAllCoroutines();

		currentlyVisibleTargets = 0;
		targetsToTakeDown = 0;
		lastDynamicTarget = null;

		if (HasDynamicTargets) {
			for (int i = 0; i < dynamicTargets.Count; i++) {
				dynamicTargets[i].Show(false);
			}
		}

		if (HasStaticTargets) {
			for (int i = 0; i < staticTargets.Count; i++) {
				staticTargets[i].Show(false);
			}
		}
	}

	private System.Collections.IEnumerator ShowTargets() {
		for (int i = 0; i < sendEventsOnBegin.Count; i++) {
			Evt.Dispatch(sendEventsOnBegin[i]);
		}

		if (HasStaticTargets) {
			currentlyVisibleTargets = staticTargets.Count; //Don't present them - they're already visible, just count their number
			// Static boards show themselves on enable, so they are only counted here. The
			// coroutine waits until fewer than amountOfSimultaneousTargets are up; with 3 static
			// boards and a limit of 2, it waits for two hits.
			yield return new WaitWhile(()=> currentlyVisibleTargets >= amountOfSimultaneousTargets);
		}

		if (HasDynamicTargets) {
			while (targetsToTakeDown > 0) {
				int i = 0;
				// A board is raised only while more hits are needed than boards are up. With 3
				// hits left and 2 boards up, one more is raised; with 2 left and 2 up, none is.
				while (i < dynamicTargets.Count && targetsToTakeDown - currentlyVisibleTargets > 0) {

					//Skip the last used board - if there are at least others to shoot down
					if (!dynamicTargets[i].CanShootDown && (lastDynamicTarget != dynamicTargets[i] || dynamicTargets.Count == 1)) {
						currentlyVisibleTargets++;
						lastDynamicTarget = dynamicTargets[i];

						dynamicTargets[i].Show(true);

						yield return new WaitUntil(() => (currentlyVisibleTargets < amountOfSimultaneousTargets || !(targetsToTakeDown > 0)));
					}
					i++;
				}

				// When every needed hit already has a board up, the coroutine waits for those
				// hits. Otherwise it reshuffles and walks the list again, and the yield below
				// limits it to one pass per frame.
				if (targetsToTakeDown - currentlyVisibleTargets <= 0) {
					yield return new WaitUntil(() => targetsToTakeDown <= 0);
				}
				else if (targetsToTakeDown > 0) {
					Shuffle();
				}

				yield return null;
			}
		}

		yield return new WaitUntil(() => targetsToTakeDown <= 0);

		EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);

		for (int i = 0; i < sendEventsOnEnd.Count; i++) {
			Evt.Dispatch(sendEventsOnEnd[i]);
		}

		CurrentState = State.ended;

		Evt.Dispatch("ForceFinishEnemyWave");
	}

	private void Shuffle() {
		if (HasDynamicTargets) {
			List<AnimatedTargetBoard> temp = dynamicTargets.Select(x => x).ToList();
			for (int i = 0; i < dynamicTargets.Count; i++) {
				// Draws without replacement from a copy, which produces a random ordering of the
				// same boards. The integer overload of Random.Range excludes its upper bound.
				var randIndex = Random.Range(0, temp.Count);

				dynamicTargets[i] = temp[randIndex];
				temp.RemoveAt(randIndex);
			}
		}
	}

	private void FillTargets() {
		Transform dynamicTargetParent = transform.Find("Dynamic");
		Transform staticTargetParent = transform.Find("Static");

		if (dynamicTargetParent) {
			// Without includeInactive, GetComponentsInChildren skips inactive boards. A missing
			// child leaves the list null, which HasDynamicTargets and HasStaticTargets allow for.
			dynamicTargets = dynamicTargetParent.GetComponentsInChildren<AnimatedTargetBoard>().ToList();
		}

		if (staticTargetParent) {
			staticTargets = staticTargetParent.GetComponentsInChildren<AnimatedTargetBoard>().ToList();
		}
	}

	public void ShowWave() {
		// Removing before adding keeps a repeated ShowWave from subscribing the handlers twice.
		EvtBase<EvtDelegate<float, GameObject, string>>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);
		EvtBase<EvtDelegate<AbstractTargetBoard>>.Unregister("AbstractTargetBoard.WILL_BE_TARGET_SHOT", OnTargetWillBeShot);

		EvtBase<EvtDelegate<float, GameObject, string>>.Register("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);
		EvtBase<EvtDelegate<AbstractTargetBoard>>.Register("AbstractTargetBoard.WILL_BE_TARGET_SHOT", OnTargetWillBeShot);


		StopAllCoroutines();
		CurrentState = State.started;
		currentlyVisibleTargets = 0;
		StartCoroutine(ShowTargets());
	}
}
