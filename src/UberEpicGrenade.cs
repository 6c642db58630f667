/*
 * Drives a slow-motion kill camera: once per instance, the object flies toward an enemy's starting
 * position while Time.timeScale is eased toward a target that distance-triggered actions keep
 * changing. Start is a coroutine that waits one frame, then (unless cancelled) attaches a LookAt,
 * strips zoom controllers from child cameras, pauses enemies and player effects, and queues three
 * actions. Update moves the object, eases the time scale and fires each action once as the
 * distance shrinks. OnCancelAnim, reached through a registered event, undoes the setup and
 * destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityHelpers;

public class UberEpicGrenade : MonoBehaviour {
	/* INLINE CLASSES */
	abstract class CameraAction {
		/// <summary>
		/// An action fires once, in the first Update where the distance to the enemy's starting
		/// position drops strictly below distanceToEnemy; executed stops it firing again.
		/// </summary>
		public float distanceToEnemy;
		public bool executed;
		public abstract void Execute (UberEpicGrenade bullet);
	}
	class ChangeTimeScale : CameraAction { //Change time scale to the target value when reaching the distance to enemy
		private float targetTimeScale;
		private float changingSpeed;
		public ChangeTimeScale(float distanceToEnemy, float targetTimeScale, float changingSpeed){
			this.distanceToEnemy = distanceToEnemy;
			this.targetTimeScale = targetTimeScale;
			this.changingSpeed = changingSpeed;
		}
		/// <summary>
		/// Only sets a target and rate; Update then moves Time.timeScale toward the target by
		/// changingSpeed per unscaled second.
		/// </summary>
		public override void Execute (UberEpicGrenade ub) {
			ub.timeScaleTarget = targetTimeScale;
			ub.timeScaleChangingSpeed = changingSpeed;
		}
	}
	class CallDelegate : CameraAction {
		private System.Action action;
		public CallDelegate(float distanceToEnemy, System.Action action){
			this.distanceToEnemy = distanceToEnemy;
			this.action = action;
		}
		public override void Execute (UberEpicGrenade bullet) {
			action ();
		}
	}
	/// <summary>
	/// Static, so shared by all instances; set true after setup and false by the final action or a
	/// cancel.
	/// </summary>
	public static bool isAnimating = false;
	/* VARIABLES */
	[HideInInspector] public Vector3 grenadePosition;
	[HideInInspector] public float timeScaleTarget;
	[HideInInspector] public float timeScaleChangingSpeed;
	[HideInInspector] public Transform enemy;
	public SmoothCameraMove cameraMove;
	public AnimationCurve cameraPositionX;
	public AnimationCurve cameraPositionY;
	public AnimationCurve cameraPositionZ;
	bool cancel;
	bool update = false;
	bool particlesCreated;
	float timeElapsed;
	float timeElapsedUnscaled;
	int currentAction;
	List<CameraAction> actions;
	float distanceToTarget; //Distance between the origin and the target
	Vector3 enemyStartingPosition;
	float stopCameraDistance;
	Camera[] cameras;
	void Awake(){
		timeElapsed = 0f;
		timeElapsedUnscaled = 0f;
		currentAction = 0;
		particlesCreated = false;
		actions = new List<CameraAction> ();

		// Registered here and removed in OnDestroy, so a cancel can arrive before Start's first
		// frame has passed.
		EvtBase<EvtDelegate>.Register("CameraAnimations.DisableFinalKillCam", OnCancelAnim);
	}

	void OnDestroy(){
		EvtBase<EvtDelegate>.Unregister ("CameraAnimations.DisableFinalKillCam", OnCancelAnim);
	}
	//Initialize everything
	public IEnumerator Start () {
		enemyStartingPosition = enemy.position;
		float betweenEnemyGrenadeDist = Vector3.Distance (grenadePosition, enemyStartingPosition);
		// Clamping keeps the stop point between 6 and 7.5 units from the enemy's start; a grenade
		// 2 units away gives 6, one 10 units away gives 7.5.
		stopCameraDistance = 3f + Mathf.Clamp (betweenEnemyGrenadeDist, 3f, 4.5f);
		float beforeStopDistance = stopCameraDistance + 3f; //for time changing
		float resetTimeScaleDistance = stopCameraDistance + 1f; //time back to normal
		yield return null; //Give a little time to deactivate CameraRotateTowardsHit scripts
		if (cancel) {
			Destroy (gameObject);
			yield break;
		}
		isAnimating = true;
		distanceToTarget = Vector3.Distance (transform.position, enemyStartingPosition);
		update = true;
		transform.LookAt (enemyStartingPosition);
		var lookAt = gameObject.AddComponent<LookAt> ();
		lookAt.target = enemy;
		cameras = transform.GetComponentsInChildren<Camera> ();
		foreach (var cam in cameras)
			Destroy (cam.GetComponent<CameraZoomController> ());

		PlayerManager.instance.playerWeapon.EnableMuzzle = false;
		PlayerManager.instance.PauseEnemies ();
		PlayerManager.instance.PlayerSoundsEnabled = false;
		foreach (var b in PlayerManager.instance.playerWeapon.LastBullets)
			b.SetActive (false);
		// The threshold equals the starting distance, so this fires on the first frame the object
		// moves closer; from 0.25 the scale reaches 0.03 after about 0.055 unscaled seconds (0.22
		// / 4).
		actions.Add (new ChangeTimeScale (distanceToTarget, 0.03f, 4f));
		// OnCancelAnim reads actions[1] to learn whether enemies are still paused, so this must
		// stay the second action added.
		actions.Add (new CallDelegate (stopCameraDistance + 0.1f, delegate() {
			if (transform != null) {
				PlayerManager.instance.ResumeEnemies ();
				if (enemy != null) {
					cameraMove.targetPosition = enemy.position + Vector3.up;
					cameraMove.targetGaze = enemy.position;
				}
			}
		}));
		// Final action: returns control to cameraMove, then a short dip to 0.15 followed by an
		// ease back to 1 at 1.5 per second.
		actions.Add (new CallDelegate (stopCameraDistance, delegate() {
			CameraAnimations.anyIsPlaying = false;
			isAnimating = false;
			Evt.Dispatch ("endBulletAnimation");
			UnityHelpers.Delayed.Call (0.01f, delegate() {
				timeScaleTarget = 0.15f;
				timeScaleChangingSpeed = 40f;
				UnityHelpers.Delayed.Call (0.2f, delegate() {
					timeScaleTarget = 1f;
					timeScaleChangingSpeed = 1.5f;
				});
			});
			if (gameObject != null) {
				Destroy (transform.GetComponent<LookAt> ());
				cameraMove.enabled = true;
			}
		}));
		Time.timeScale = 0.25f;
		yield break;
	}

	void Update () {
		if (PlayerManager.instance.paused || !update)
			return;
		float distanceToDestination = Vector3.Distance (transform.position, enemyStartingPosition);
		// The step uses unscaled time, so the approach speed ignores slow motion; at three times
		// the starting distance per second, the full trip would take about a third of a second.
		// Distance is measured to the starting position but movement heads for the enemy's current
		// one.
		if (distanceToDestination > stopCameraDistance)
			transform.position = Vector3.MoveTowards (transform.position, enemy.position, distanceToTarget * 3f * Time.unscaledDeltaTime);
		Time.timeScale = Mathf.MoveTowards (Time.timeScale, timeScaleTarget, Time.unscaledDeltaTime * timeScaleChangingSpeed);
		timeElapsed += Time.deltaTime;
		for (int i = 0; i < actions.Count; i++) {
			if (!actions [i].executed && actions [i].distanceToEnemy > distanceToDestination) {
				actions [i].Execute (this);
				actions [i].executed = true;
			}
		}
	}

	void OnCancelAnim () {
		cancel = true;
        isAnimating = false;
		// update is only true if Start got past its cancel check, so only setup that actually ran
		// is undone; the action list is filled only then.
		if (update) {
			update = false;
			Time.timeScale = 1f;
			PlayerManager.instance.playerWeapon.EnableMuzzle = true;
			PlayerManager.instance.PlayerSoundsEnabled = true;
			if (!actions [1].executed)
				PlayerManager.instance.ResumeEnemies ();
			if (gameObject != null)
				transform.parent = null;
		}
		Destroy (gameObject);
	}
	/// <summary>
	/// Recursively gives root and every descendant zero local position, identity rotation and unit
	/// scale.
	/// </summary>
	void ResetAllTransforms (Transform root) {
		root.transform.localPosition = Vector3.zero;
		root.transform.localRotation = Quaternion.identity;
		root.transform.localScale = Vector3.one;
		foreach (Transform child in root.transform) {
			ResetAllTransforms (child);
		}
	}
}
