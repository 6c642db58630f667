/*
 * Runs the first-run tutorial as a state machine built from State and Transition objects, and
 * stores progress as an integer under TUTORIAL_STEP in PersistentData. InitMachine builds the
 * graph once. Each transition's onEnter registers an Evt listener and its onExit removes it, so
 * game events such as StartTutorial, TutorialEnemyOnScene, TaskKillEvent, enemySelected and
 * BarrelExploded move the flow. State handlers dispatch HUD and weapon events and run coroutines
 * that repeat the aiming hint. killCounter is shared by the states and the targeting handler to
 * limit hints to the early kills.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Galnovia;
using UnityHelpers;

public class TutorialManager : MonoSingleton<TutorialManager>
{
	private const int secondWaveToKill = 2;
	private const int firstMissionEnemiesToKillAndShowTapToShoot = 1;


	public bool skipDailyReward;
	public bool briefingTutorialMode;

	public bool survivalEnabled = true;

	public PlayerWeapon playerWeapon;

	public ChallengeMission[] tutorialMissions;
	public ChallengeMissionSet tutorialSet;
	StateMachine machine;

	int killCounter = 0;

	GameObject enemyToKill;
	/// <summary>
	/// Holds the name of the last entered state; it is only written and logged.
	/// </summary>
	string currentState = string.Empty;

	public static SharedObjectsTutorialReferences SharedObjectsTutorialReferences { get; set; }

	public override void Init()
	{
		DontDestroyOnLoad(gameObject);
	}

	public static string TUTORIAL_STEP = "tutorialState";

	public enum TutorialState : int
	{
		startTutorial = 0,
		firstMissionFinished = 1,

		stateTutorialCompleted = 1000,
	}

	/// <summary>
	/// Needs exact equality with 1000, so a stored intermediate step such as 1 still counts as not
	/// passed, and a missing key reads as 0.
	/// </summary>
	public static bool TutorialPassed()
	{
		return PersistentData.GetInt(TUTORIAL_STEP, 0, PersistentData.StartTrackMode.notEncrypted) == (int)TutorialState.stateTutorialCompleted;
	}

	/// <summary>
	/// Uses &gt;=, so a stored 1 passes firstMissionFinished and startTutorial but not
	/// stateTutorialCompleted.
	/// </summary>
	public static bool TutorialPassedStep(TutorialState step)
	{
		return PersistentData.GetInt(TUTORIAL_STEP, 0, PersistentData.StartTrackMode.notEncrypted) >= (int)step;
	}

	public static TutorialState GetCurrentState()
	{
		// The raw stored integer is cast as is, so a value with no enum member still comes back as
		// a TutorialState.
		int state = PersistentData.GetInt(TUTORIAL_STEP, 0, PersistentData.StartTrackMode.notEncrypted);
		return (TutorialState)state;
	}

	public void ForcePassTutorial()
	{
		// Unlike SaveTutorialStep, this does not call PersistentData.Save and leaves any running
		// machine untouched.
		PersistentData.SetInt(TUTORIAL_STEP, (int)TutorialState.stateTutorialCompleted, false);
	}

	public void ResetLevel()
	{
		// Clearing killCounter re-enables the hint logic that is gated on the first kills.
		killCounter = 0;
	}

	public ChallengeMission CurrentMission
	{
		get
		{
			// Returns the first unfinished mission in array order, or null once all are finished.
			for (int i = 0; i < tutorialMissions.Length; i++)
			{
				if (!tutorialMissions[i].Finished)
					return tutorialMissions[i];
			}
			return null;
		}
	}

	public static string GetMissionTutorialTextKey(ChallengeMission mission)
	{
		// Any missionIndex other than 0 gets the second-mission text key.
		if (mission.missionIndex == 0)
			return "tutorialstoryfirstmission";
		return "tutorialstorysecondmission";
	}

	Dictionary<string, bool> firstMissionArrows;
	string activeArrow;

	public void InitMachine()
	{
		// The flag makes every call after the first a no-op, including the early-return paths
		// below, which also set it.
		if (initialized)
			return;
		if (TutorialPassed())
		{
			initialized = true;
			return;
		}

		if (tutorialMissions == null || tutorialMissions.Length == 0)
		{
			initialized = true;
			DDebug.LogError("There are no tutorial missions available", LogTags.defaultTag);
			return;
		}

		// If the last mission is already finished, the stored step is promoted to completed, but
		// without an explicit Save.
		if (tutorialMissions.Last().Finished)
		{
			PersistentData.SetInt(TUTORIAL_STEP, (int)TutorialState.stateTutorialCompleted, false);
			initialized = true;
			return;
		}

		initialized = true;
		machine = new StateMachine();

		// Exits the machine and drops the reference. While initialized stays true, the following
		// InitMachine call returns at once.
		EvtDelegate<ChallengeMission> exitTutorial = (mission) => {
			machine.Exit();
			machine = null;
			InitMachine();
		};

		// The main-menu exit handler is registered only while the machine runs: machine onEnter
		// adds it and onExit removes it.
		machine.onEnter += () => {
			Evt<ChallengeMission>.Register("ExitToMainMenuClicked", exitTutorial);
		};

		machine.onExit += () => {
			Evt<ChallengeMission>.Unregister("ExitToMainMenuClicked", exitTutorial);
		};

		State stateInit = new State(machine);
		State stateStartTutorial = new State(machine);
		State stateWaitingForEnemy = new State(machine);
		State stateTapToShoot = new State(machine);
		State stateWaitFor2ndWave = new State(machine);
		State stateSelectEnemy = new State(machine);
		State stateKillOneEnemy = new State(machine);
		State stateWaitForMissionEnd = new State(machine);

		stateInit.onEnter += () => {
			currentState = "init";
			DDebug.Log(currentState, LogTags.tutorial);
		};

		stateStartTutorial.onEnter += () => {
			currentState = "startTutorial";
			DDebug.Log(currentState, LogTags.tutorial);
		};

		stateWaitingForEnemy.onEnter += () => {
			currentState = "stateWaitingForEnemy";
			DDebug.Log(currentState, LogTags.tutorial);
			// Shooting stays off until TutorialEnemyOnScene moves the flow to tap-to-shoot, which
			// enables it again.
			Evt.Dispatch("PlayerWeapon.DisableShooting");
			Evt.Dispatch("showHud");
		};

		stateTapToShoot.onEnter += () => {
			currentState = "stateTapToShoot";
			DDebug.Log(currentState, LogTags.tutorial);
			Evt.Dispatch("PlayerWeapon.EnableShooting");
			// Needs an active object named TutorialEnemyHead at this point, because its transform
			// is used for the camera lock two lines down.
			enemyToKill = GameObject.Find("TutorialEnemyHead");
			Evt.Dispatch("TutorialShowTapToShootEvent");
			PlayerManager.instance.LockCameraOnTarget(enemyToKill.transform, 0.75f);
			PlayerManager.instance.playerWeapon.ZoomCameraWithoutAiming(true, false);
		};

		{
			// Answers each EnemyWaveInit request by calling its callback immediately. It is
			// registered only while waiting for the second wave.
			EvtDelegate<System.Action> makeNoLimit = (System.Action callback) =>  callback();
			stateWaitFor2ndWave.onEnter += () => {
				currentState = "stateWaitFor2ndWave";
				DDebug.Log(currentState, LogTags.tutorial);
				EvtBase<EvtDelegate<System.Action>>.Register("EnemyWaveInit", makeNoLimit);
			};

			stateWaitFor2ndWave.onExit += () => {
				EvtBase<EvtDelegate<System.Action>>.Unregister("EnemyWaveInit", makeNoLimit);
			};
		}

		stateSelectEnemy.onEnter += () => {
			currentState = "stateSelectEnemy";
			DDebug.Log(currentState, LogTags.tutorial);

			Evt.Dispatch("TutorialHideTapToShootEvent");
			// The camera tracking runs only with swipe controls and killCounter 0 or 1, that is,
			// before the second kill.
			if (UserPreferences.currentControlsType == ControlsType.SWIPE && killCounter < 2)
			{
				StartCoroutine("TrackCameraRotation");
			}

			// After the first kill, any aiming hint left from the previous enemy is hidden.
			if (killCounter > 0)
			{
				Evt.Dispatch("TutorialHideAimingTutorialEvent");
			}

			GameObject[] enemiesOnScene = GameObject.FindGameObjectsWithTag("Enemy");

			// Picks the first enemy that is alive and still has futureHp above 0. It enables that
			// enemy's shoot notification and dispatches enemySelected 0.2 s later, tied to the
			// shared tutorial object. The break limits this to one dispatch. If no enemy
			// qualifies, nothing is dispatched and the state waits for BarrelExploded.
			foreach (var i in enemiesOnScene)
			{
				Enemy enemy = i.GetComponent<Enemy>();
				if (enemy != null && enemy.alive && enemy.futureHp > 0)
				{
					ShootNotificationCustomValues shootNotification = i.GetComponentOnSelfOrInChilds<ShootNotificationCustomValues>();
					if (shootNotification != null)
					{
						shootNotification.enabled = true;
					}
					Delayed.Call(0.2f, () => {
						Evt.Dispatch("enemySelected");
					}, SharedObjectsTutorialReferences.gameObject);
					break;
				}
			}
		};

		{
			// When aim lands on an enemy, this stops the repeating hint and hides it, and for
			// killCounter up to 1 shows tap-to-shoot without fade. When aim is lost, it restarts
			// the hint. The running flag keeps a second copy of the coroutine from starting.
			EvtDelegate<bool> targetingEnemy = (bool targeting) => {
				if (targeting)
				{
					if (aimingTutorialCoroutineRunning)
					{
						StopCoroutine("ShowSwipeTutorial");
						aimingTutorialCoroutineRunning = false;
					}
					Evt.Dispatch("TutorialHideAimingTutorialEvent");
					if (killCounter <= 1)
					{
						Evt.Dispatch("TutorialShowTapToShootNoFadeEvent");
					}
				}
				else
				{
					if (!aimingTutorialCoroutineRunning)
					{
						StartCoroutine("ShowSwipeTutorial");
						aimingTutorialCoroutineRunning = true;
					}
				}
			};

			stateKillOneEnemy.onEnter += () => {
				currentState = "stateKillOneEnemy";
				DDebug.Log(currentState, LogTags.tutorial);
				// The counter rises on each entry, so the first selected enemy makes it 1. The
				// hint and targeting listener are set up only for the first two entries.
				killCounter++;

				if (killCounter <= 2)
				{
					StartCoroutine("ShowSwipeTutorial");
					aimingTutorialCoroutineRunning = true;
					EvtBase<EvtDelegate<bool>>.Register("PlayerWeapon.TargettingEnemy", targetingEnemy);
				}
			};

			stateKillOneEnemy.onExit += () => {
				// Both coroutines are started by name, so they must also be stopped by name here.
				// This keeps them from running on into the next state.
				StopCoroutine("TrackCameraRotation");
				StopCoroutine("ShowSwipeTutorial");
				aimingTutorialCoroutineRunning = false;
				EvtBase<EvtDelegate<bool>>.Unregister("PlayerWeapon.TargettingEnemy", targetingEnemy);
			};
		}

		stateWaitForMissionEnd.onEnter += () => {
			currentState = "waitForMissionEnd";
			DDebug.Log(currentState, LogTags.tutorial);
			// A barrel can end the fight from enemy selection, whose camera tracking no state
			// exit stops; the swipe hints end with the fight.
			StopCoroutine("TrackCameraRotation");
			StopCoroutine("ShowSwipeTutorial");
			aimingTutorialCoroutineRunning = false;
			// Writes and flushes the step, so a restart resumes from stateWaitForMissionEnd.
			SaveTutorialStep(TutorialState.firstMissionFinished);
		};


		State initialState = stateStartTutorial;

		// current state in case start
		if (GetCurrentState() == TutorialState.startTutorial)
		{
			// A fresh start skips the daily reward, turns on briefing mode, grants starting items
			// and forces swipe controls.
			skipDailyReward = true;
			briefingTutorialMode = true;
			EquipmentManager.Instance.SetStartingItems();
			UserPreferences.currentControlsType = ControlsType.SWIPE;
		}
		else if (GetCurrentState() == TutorialState.firstMissionFinished)
		{
			// When resuming after the first mission, the flow skips straight to waiting for
			// mission end. If the first mission is finished, the code sets the stored ssg08 value
			// and equips ssg08 to the pistol slot.
			initialState = stateWaitForMissionEnd;

			if (tutorialMissions.First().Finished)
			{
				PersistentData.SetInt("ssg08", 1, true);
				PersistentDataAccessors.EquipItemToSlot("pistol", "ssg08");
			}
		}

		Transition transInitStart = new Transition(stateInit, initialState);
		// Performing the transition from its own onEnter makes stateInit pass straight through to
		// the chosen initial state.
		transInitStart.onEnter += () => {
			transInitStart.Perform();
		};

		Transition transStartWaitingForEnemy = new Transition(stateStartTutorial, stateWaitingForEnemy);
		transStartWaitingForEnemy.onEnter += () => {
			Evt.Register("StartTutorial", transStartWaitingForEnemy.Perform);
		};
		transStartWaitingForEnemy.onExit += () => {
			Evt.Unregister("StartTutorial", transStartWaitingForEnemy.Perform);
		};

		Transition transWaitingForEnemyTapToShoot = new Transition(stateWaitingForEnemy, stateTapToShoot);
		transWaitingForEnemyTapToShoot.onEnter += () => {
			Evt.Register("TutorialEnemyOnScene", transWaitingForEnemyTapToShoot.Perform);
		};
		transWaitingForEnemyTapToShoot.onExit += () => {
			Evt.Unregister("TutorialEnemyOnScene", transWaitingForEnemyTapToShoot.Perform);
		};

		Transition transTapToShoot2ndWave = new Transition(stateTapToShoot, stateWaitFor2ndWave);

		// Any TaskKillEvent in tap-to-shoot counts as the tutorial kill. It hides the prompt,
		// releases the camera lock, undoes the zoom and then advances.
		EvtDelegate<WeaponItem, Enemy, bool, bool> transTapToShoot2ndWaveHandleKillEvent = (data, enemy, headshot, barrel) => {
			Evt.Dispatch("TutorialHideTapToShootEvent");
			PlayerManager.instance.LockCameraOnTarget(null, 0.75f);
			PlayerManager.instance.playerWeapon.ZoomCameraWithoutAiming(false, true);
			transTapToShoot2ndWave.Perform();
		};

		transTapToShoot2ndWave.onEnter += () => {
			EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Register("TaskKillEvent", transTapToShoot2ndWaveHandleKillEvent);
		};

		transTapToShoot2ndWave.onExit += () => {
			EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Unregister("TaskKillEvent", transTapToShoot2ndWaveHandleKillEvent);
		};

		Transition transWait2ndSelectEnemy = new Transition(stateWaitFor2ndWave, stateSelectEnemy);
		EvtDelegate Peform2ndSelect = () => {
			transWait2ndSelectEnemy.Perform();
		};

		transWait2ndSelectEnemy.onEnter += () => {
			Evt.Register("TutorialEnemyOnScene", Peform2ndSelect);
		};

		transWait2ndSelectEnemy.onExit += () => {
			Evt.Unregister("TutorialEnemyOnScene", Peform2ndSelect);
		};

		Transition transSelectKillOneEnemy = new Transition(stateSelectEnemy, stateKillOneEnemy);
		transSelectKillOneEnemy.onEnter += () => {
			Evt.Register("enemySelected", transSelectKillOneEnemy.Perform);
		};
		transSelectKillOneEnemy.onExit += () => {
			Evt.Unregister("enemySelected", transSelectKillOneEnemy.Perform);
		};

		Transition transKillOneEnemySelectEnemy = new Transition(stateKillOneEnemy, stateSelectEnemy);
		EvtDelegate<WeaponItem, Enemy, bool, bool> transKillOneEnemySelectEnemyEvent = (data, enemy, headshot, barrel) => {
			// Only kills of type 0 send the flow back to selection. Other kill events leave
			// stateKillOneEnemy waiting.
			if (enemy != null && enemy.type == 0)
			{
				transKillOneEnemySelectEnemy.Perform();
			}
		};

		transKillOneEnemySelectEnemy.onEnter += () => {
			EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Register("TaskKillEvent", transKillOneEnemySelectEnemyEvent);
		};
		transKillOneEnemySelectEnemy.onExit += () => {
			EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Unregister("TaskKillEvent", transKillOneEnemySelectEnemyEvent);
		};

		Transition transSelectEnemyWaitForMissionEnd = new Transition(stateSelectEnemy, stateWaitForMissionEnd);
		EvtDelegate tutorialMissionFinishedCallback2 = () => {
			// A barrel explosion during selection toggles the barrel arrow before ending the
			// fight.
			Evt.Dispatch("BarrelTutorialArrowToggle");
			transSelectEnemyWaitForMissionEnd.Perform();
		};
		transSelectEnemyWaitForMissionEnd.onEnter += () => {
			Evt.Register("BarrelExploded", tutorialMissionFinishedCallback2);
		};
		transSelectEnemyWaitForMissionEnd.onExit += () => {
			Evt.Unregister("BarrelExploded", tutorialMissionFinishedCallback2);
		};
		// A barrel can also end the fight while the second wave has not yet arrived.
		Transition transWait2SelectEnemyWaitForMissionEnd = new Transition(stateWaitFor2ndWave, stateWaitForMissionEnd);
		transWait2SelectEnemyWaitForMissionEnd.onEnter += () => {
			Evt.Register("BarrelExploded", transWait2SelectEnemyWaitForMissionEnd.Perform);
		};
		transWait2SelectEnemyWaitForMissionEnd.onExit += () => {
			Evt.Unregister("BarrelExploded", transWait2SelectEnemyWaitForMissionEnd.Perform);
		};

		Transition transKillWaitForMissionEnd = new Transition(stateSelectEnemy, stateWaitForMissionEnd);
		transKillWaitForMissionEnd.onEnter += () => {
			Evt.Register("BarrelExploded", transKillWaitForMissionEnd.Perform);
		};
		transKillWaitForMissionEnd.onExit += () => {
			Evt.Unregister("BarrelExploded", transKillWaitForMissionEnd.Perform);
		};

		Transition transOneEnemyWaitForMissionEnd = new Transition(stateKillOneEnemy, stateWaitForMissionEnd);
		transOneEnemyWaitForMissionEnd.onEnter += () => {
			Evt.Register("BarrelExploded", transOneEnemyWaitForMissionEnd.Perform);
		};
		transOneEnemyWaitForMissionEnd.onExit += () => {
			Evt.Unregister("BarrelExploded", transOneEnemyWaitForMissionEnd.Perform);
		};

		// Entering the machine fires its onEnter, which registers the main-menu exit handler.
		machine.Enter();
	}

	void SaveTutorialStep(TutorialState step)
	{
		// The step is flushed immediately with Save, unlike the other writes to TUTORIAL_STEP.
		PersistentData.SetInt(TUTORIAL_STEP, (int)step, false);
		PersistentData.Save();
	}

	public void FinishTutorial()
	{
		// The guard makes completion, the achievement unlock and the machine teardown happen at
		// most once.
		if (!TutorialPassed())
		{
			SaveTutorialStep(TutorialState.stateTutorialCompleted);
			AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.tutorialCompleted, false);
			if (machine != null)
			{
				machine.Exit();
				machine = null;
			}
		}
	}

	/// <summary>
	/// Shows the aiming hint, then repeats it every 8 seconds until it is stopped by name.
	/// </summary>
	IEnumerator ShowSwipeTutorial()
	{
		while (true)
		{
			Evt.Dispatch("TutorialShowAimingTutorialEvent");
			yield return new WaitForSeconds(8.0f);
		}
	}

	/// <summary>
	/// Every frame, this compares the camera's forward vector with the last saved one. A difference
	/// above 0.1 between unit vectors is about a 5.7 degree turn. That restarts the hint coroutine,
	/// which shows the hint right away, and the next line hides it in the same frame. As a result,
	/// the hint reappears 8 seconds after the last noticeable camera move.
	/// </summary>
	IEnumerator TrackCameraRotation()
	{
		CameraController camera = PlayerManager.instance.cameraController;
		Vector3 startingCameraRotation = camera.transform.forward;

		while (true)
		{
			if ((startingCameraRotation - camera.transform.forward).magnitude > 0.1f)
			{
				StopCoroutine("ShowSwipeTutorial");
				StartCoroutine("ShowSwipeTutorial");
				aimingTutorialCoroutineRunning = true;
				startingCameraRotation = camera.transform.forward;
				Evt.Dispatch("TutorialHideAimingTutorialEvent");
			}
			yield return null;
		}
	}

	/// <summary>
	/// Mirrors whether ShowSwipeTutorial is running, so the targeting handler neither stacks copies
	/// nor skips a restart.
	/// </summary>
	bool aimingTutorialCoroutineRunning = false;

	bool initialized = false;

	public override void OnApplicationQuit()
	{
		base.OnApplicationQuit();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
	}
}
