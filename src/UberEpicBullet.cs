/*
 * Plays a slow-motion kill shot. The bullet object flies from the weapon's zoomed-out bullet
 * source to bulletTargetPosition while a camera parented to it follows animation curves. Meanwhile
 * the global time scale is eased toward targets set by distance-triggered actions. Start waits one
 * frame, then sets up the camera, pauses enemies and queues the actions. Update moves the bullet,
 * eases Time.timeScale and field of view, and fires each action once the remaining distance drops
 * below its threshold. Near impact the camera detaches to frame the enemy, and the last action
 * hides the bullet, dispatches the hit events and brings time back to normal. The
 * CameraAnimations.DisableFinalKillCam event cancels the sequence through OnCancelAnim.
 */
using System;
using Action = System.Action;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class UberEpicBullet : MonoBehaviour
{
	/// <summary>
	/// One step of the timeline, fired when the bullet's remaining distance falls below
	/// distanceToEnemy; executed keeps it from firing a second time.
	/// </summary>
	private abstract class CameraAction
	{
		public float distanceToEnemy;

		public bool executed;

		public abstract void Execute(UberEpicBullet bullet);
	}

	private class ChangeTimeScale : CameraAction
	{
		private float targetTimeScale;

		private float changingSpeed;

		public ChangeTimeScale(float distanceToEnemy, float targetTimeScale, float changingSpeed)
		{
			this.distanceToEnemy = distanceToEnemy;
			this.targetTimeScale = targetTimeScale;
			this.changingSpeed = changingSpeed;
		}

		/// <summary>
		/// Only sets the target and the rate; Update does the easing of Time.timeScale.
		/// </summary>
		public override void Execute(UberEpicBullet bullet)
		{
			bullet.timeScaleTarget = targetTimeScale;
			bullet.timeScaleChangingSpeed = changingSpeed;
		}
	}

	private class CallDelegate : CameraAction
	{
		private Action action;

		public CallDelegate(float distanceToEnemy, Action action)
		{
			this.distanceToEnemy = distanceToEnemy;
			this.action = action;
		}

		public override void Execute(UberEpicBullet bullet)
		{
			action();
		}
	}

	/// <summary>
	/// Static flag for a kill cam in progress: set in Start after the first frame, and cleared by
	/// the final action or by a cancel.
	/// </summary>
	public static bool isAnimating = false;

	public GameObject bloodStainPrefab;

	public GameObject particlesPrefab;

	public GameObject mesh;

	public AnimationCurve cameraPositionX;

	public AnimationCurve cameraPositionY;

	public AnimationCurve cameraPositionZ;

	public AnimationCurve cameraPositionZCloseKill;

	public float bulletLerp = 100f;

	[HideInInspector]
	public Vector3 bulletTargetPosition;

	[HideInInspector]
	public Vector3 bulletVelocity;

	[HideInInspector]
	public float timeScaleTarget;

	[HideInInspector]
	public float timeScaleChangingSpeed;

	[HideInInspector]
	public Transform enemy;

	[HideInInspector]
	public SmoothCameraMove attachedCamera;

	private bool cancel;

	private bool update;

	private bool particlesCreated;

	private float timeElapsed;

	private float timeElapsedUnscaled;

	private int currentAction;

	private List<CameraAction> actions;

	private float lastTimer;

	private float distanceToTarget;

	private float betweenEnemyBarrelDist;

	public bool onBarrelShot;

	private Transform barrelOnShot;

	public List<Enemy> enemiesHitByExplosion;

	private float beforeHitSlow2Distance;

	private float beforeHitFastenDistance;

	private Camera[] cameras;

	private void Awake()
	{
		timeElapsed = 0f;
		timeElapsedUnscaled = 0f;
		currentAction = 0;
		particlesCreated = false;
		actions = new List<CameraAction>();
		EvtBase<EvtDelegate>.Register("CameraAnimations.DisableFinalKillCam", OnCancelAnim);
	}

	private void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister("CameraAnimations.DisableFinalKillCam", OnCancelAnim);
	}

	public IEnumerator Start()
	{
		base.transform.position = MonoSingleton<PlayerManager>.instance.playerWeapon.ZoomedOutBulletSourcePosition;
		distanceToTarget = Vector3.Distance(base.transform.position, bulletTargetPosition);
		float startingTimeScaleChangingSpeed = 0.04f;
		// The scales grow with shot length and are clamped. For a 20-unit shot, fastTimeScale =
		// 1*clamp(2,1,10) = 2, fastTimeScaleChangingSpeed = 0.75*clamp(0.67,1,3) = 0.75,
		// fastTimeSlowDownScale = 0.7*2 = 1.4, and the three following speeds become 0.5, 16 and
		// 40.
		float fastTimeScale = 1f * Mathf.Clamp(distanceToTarget / 10f, 1f, 10f);
		float fastTimeScaleChangingSpeed = 0.75f * Mathf.Clamp(distanceToTarget / 30f, 1f, 3f);
		float fastTimeSlowDownScale = 0.7f * Mathf.Clamp(distanceToTarget / 10f, 1f, 10f);
		float fastTimeSlowDownScaleChangingSpeed = 0.5f * Mathf.Clamp(distanceToTarget / 30f, 1f, 4f);
		float beforeHitSlowTime2ScaleChangingSpeed = 8f * Mathf.Clamp(distanceToTarget / 10f, 1f, 15f);
		float beforeHitSlowTimeScaleChangingSpeed = 40f * Mathf.Clamp(distanceToTarget / 35f, 1f, 3f);
		float beforeHitKeepTimeScaleChangingSpeed = 0.45f;
		float beforeHitFastenTimeScaleChangingSpeed = 40f;
		float fastTimeSlowDownDistance = distanceToTarget / 2f;
		// For the same 20-unit shot this is 4.35+1 = 5.35, and beforeHitSlowDistance below is
		// 3.75+0.67 ≈ 4.42.
		beforeHitSlow2Distance = 4.35f + Mathf.Clamp(distanceToTarget / 20f, 0f, 5.5f);
		float beforeHitSlowDistance = 3.75f + Mathf.Clamp(distanceToTarget / 30f, 0f, 1.75f);
		beforeHitFastenDistance = 3.35f;
		Vector3 startingPosition = new Vector3(-3.790002f, 3.19f, -8.750002f);
		// Waiting one frame lets a cancel raised right after spawning stop the sequence before
		// time scale, enemies or camera parenting are touched.
		yield return null;
		if (cancel)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			yield break;
		}
		isAnimating = true;
		update = true;
		base.transform.LookAt(bulletTargetPosition);
		// Very short shots use the close-kill Z curve for the camera.
		if (distanceToTarget < 2.5f)
		{
			cameraPositionZ = cameraPositionZCloseKill;
		}
		bulletVelocity = base.transform.forward * bulletLerp;
		// Parenting the camera to the bullet and resetting its whole hierarchy makes the curve
		// values written in Update act as offsets in bullet space.
		attachedCamera.transform.parent = base.transform;
		ResetAllTransforms(attachedCamera.transform);
		attachedCamera.transform.localPosition = startingPosition;
		LookAt lookAt = attachedCamera.gameObject.AddComponent<LookAt>();
		lookAt.target = base.transform;
		cameras = attachedCamera.GetComponentsInChildren<Camera>();
		foreach (Camera obj in cameras)
		{
			obj.fieldOfView = 15f;
			// The zoom controller is removed so it does not override the field of view set here
			// and in Update.
			UnityEngine.Object.Destroy(obj.GetComponent<CameraZoomController>());
		}
		MonoSingleton<PlayerManager>.instance.playerWeapon.EnableMuzzle = false;
		MonoSingleton<PlayerManager>.instance.PauseEnemies();
		MonoSingleton<PlayerManager>.instance.PlayerSoundsEnabled = false;
		foreach (GameObject lastBullet in MonoSingleton<PlayerManager>.instance.playerWeapon.LastBullets)
		{
			lastBullet.SetActive(false);
		}
		betweenEnemyBarrelDist = Vector3.Distance(bulletTargetPosition, enemy.position);
		// The first action's threshold equals the starting distance, so it fires on the second
		// Update, once the bullet has moved and distance is strictly smaller. Until then
		// timeScaleTarget and its speed are both zero, so the time scale stays at the 0.003 set at
		// the end of Start.
		actions.Add(new ChangeTimeScale(distanceToTarget, fastTimeScale, startingTimeScaleChangingSpeed));
		actions.Add(new ChangeTimeScale(distanceToTarget - 0.08f, fastTimeScale, fastTimeScaleChangingSpeed));
		actions.Add(new ChangeTimeScale(fastTimeSlowDownDistance, fastTimeSlowDownScale, fastTimeSlowDownScaleChangingSpeed));
		actions.Add(new ChangeTimeScale(beforeHitSlow2Distance, 0.05f, beforeHitSlowTime2ScaleChangingSpeed));
		actions.Add(new ChangeTimeScale(beforeHitSlowDistance, 0.04f, beforeHitSlowTimeScaleChangingSpeed));
		actions.Add(new ChangeTimeScale(3.7f, 0.25f, beforeHitKeepTimeScaleChangingSpeed));
		actions.Add(new ChangeTimeScale(beforeHitFastenDistance, 1.5f, beforeHitFastenTimeScaleChangingSpeed));
		// A normal shot detaches the camera at 2.5 units; a barrel shot detaches it earlier, at
		// beforeHitFastenDistance (3.35).
		if (!onBarrelShot)
		{
			actions.Add(new CallDelegate(2.5f, delegate
			{
				if (attachedCamera != null)
				{
					attachedCamera.transform.parent = null;
					MonoSingleton<PlayerManager>.instance.ResumeEnemies();
					if (enemy != null)
					{
						attachedCamera.targetPosition = enemy.position + Vector3.up;
						attachedCamera.targetGaze = enemy.position;
					}
				}
			}));
		}
		else
		{
			actions.Add(new CallDelegate(beforeHitFastenDistance, delegate
			{
				if (attachedCamera != null)
				{
					attachedCamera.transform.parent = null;
					MonoSingleton<PlayerManager>.instance.ResumeEnemies();
					if (enemy != null)
					{
						attachedCamera.targetPosition = enemy.position + Vector3.up;
						attachedCamera.targetGaze = enemy.position;
					}
				}
			}));
		}
		// A threshold of Mathf.Epsilon fires only when distance is effectively zero, which happens
		// once MoveTowards has landed the bullet exactly on the target.
		actions.Add(new CallDelegate(Mathf.Epsilon, delegate
		{
			mesh.GetComponent<MeshRenderer>().enabled = false;
			CameraAnimations.anyIsPlaying = false;
			isAnimating = false;
			Evt.Dispatch("endBulletAnimation");
			Evt.Dispatch("UberEpicHit");
			// After impact, time dips to 0.25 after 0.15 s and returns to 1 after another 0.15 s;
			// the callbacks only set fields that Update keeps easing toward.
			UnityHelpers.Delayed.Call(0.15f, delegate
			{
				timeScaleTarget = 0.25f;
				timeScaleChangingSpeed = 40f;
				UnityHelpers.Delayed.Call(0.15f, delegate
				{
					timeScaleTarget = 1f;
					timeScaleChangingSpeed = 1.5f;
				});
			});
			if (attachedCamera != null)
			{
				UnityEngine.Object.Destroy(attachedCamera.GetComponent<LookAt>());
				attachedCamera.enabled = true;
			}
			foreach (Enemy item in enemiesHitByExplosion)
			{
				if (item.alive)
				{
					item.Stroke();
				}
				enemiesHitByExplosion = null;
			}
			UnityHelpers.Delayed.Call(0.3f, delegate
			{
				if (enemy != null)
				{
					GameObject bloodStain = UnityEngine.Object.Instantiate(bloodStainPrefab);
					FollowGameObject follow = bloodStain.GetComponent<FollowGameObject>();
					follow.target = enemy;
					follow.offset = Vector3.up * -0.1f;
				}
			}, base.gameObject);
		}));
		Time.timeScale = 0.003f;
	}

	private void Update()
	{
		float targetFieldOfView = 50f;
		float fieldOfViewSpeed = 300f;
		float velocityDamping = 5000f;
		// Nothing moves while the game is paused or before Start has finished its setup.
		if (MonoSingleton<PlayerManager>.instance.paused || !update)
		{
			return;
		}
		// Distance is measured before the move, so the actions compare against the remaining
		// distance at the start of this frame.
		float distance = Vector3.Distance(base.transform.position, bulletTargetPosition);
		base.transform.position = Vector3.MoveTowards(base.transform.position, bulletTargetPosition, bulletLerp * Time.deltaTime);
		// Easing by unscaled time keeps the rate of change the same however slow the game is
		// running.
		Time.timeScale = Mathf.MoveTowards(Time.timeScale, timeScaleTarget, Time.unscaledDeltaTime * timeScaleChangingSpeed);
		timeElapsed += Time.deltaTime;
		timeElapsedUnscaled += Time.unscaledDeltaTime;
		// Particles spawn once, at the bullet's position after its first move.
		if (!particlesCreated && timeElapsed > 0.0001f)
		{
			particlesCreated = true;
			UnityEngine.Object.Instantiate(particlesPrefab).transform.position = base.transform.position;
		}
		if (attachedCamera != null && enemy != null)
		{
			if (attachedCamera.transform.parent == base.transform)
			{
				bulletVelocity = base.transform.forward * bulletLerp;
				// The curves are sampled in real time since launch, so the camera path keeps its
				// pace regardless of slow motion.
				attachedCamera.transform.localPosition = new Vector3(cameraPositionX.Evaluate(timeElapsedUnscaled), cameraPositionY.Evaluate(timeElapsedUnscaled), cameraPositionZ.Evaluate(timeElapsedUnscaled));
				// Between beforeHitSlow2Distance and beforeHitFastenDistance the view narrows
				// toward 20 degrees. For a 20-unit shot the rate is 230 - 36 = 194 degrees per
				// scaled second. Elsewhere the target stays 50.
				if (distance <= beforeHitSlow2Distance && distance > beforeHitFastenDistance)
				{
					targetFieldOfView = 20f;
					fieldOfViewSpeed = 230f - distanceToTarget * 1.8f;
				}
				else if (distance < beforeHitFastenDistance)
				{
					fieldOfViewSpeed = 85f;
				}
			}
			else
			{
				// Once detached, the SmoothCameraMove targets frame the enemy from above and
				// behind, along the bullet's heading.
				attachedCamera.targetPosition = enemy.position + Vector3.up * 2f - base.transform.forward * 2f;
				attachedCamera.targetGaze = enemy.position - base.transform.forward * 0.3f;
				if (!onBarrelShot)
				{
					// Normal shot: the camera keeps the bullet's leftover velocity, damped toward
					// zero, so it coasts forward before settling.
					bulletVelocity = Vector3.MoveTowards(bulletVelocity, Vector3.zero, Time.deltaTime * velocityDamping);
					attachedCamera.transform.position += bulletVelocity * Time.unscaledDeltaTime;
				}
				else if (Vector3.Distance(attachedCamera.transform.position, enemy.position) <= Mathf.Clamp(2.5f + betweenEnemyBarrelDist * 2.25f, 4.5f, distanceToTarget))
				{
					bulletVelocity = Vector3.MoveTowards(bulletVelocity, -attachedCamera.transform.forward * 5f, Time.unscaledDeltaTime * velocityDamping);
					attachedCamera.transform.position += bulletVelocity * Time.unscaledDeltaTime;
				}
			}
			foreach (Camera obj in cameras)
			{
				if (attachedCamera.transform.parent == base.transform)
				{
					obj.fieldOfView = Mathf.MoveTowards(obj.fieldOfView, targetFieldOfView, Time.deltaTime * fieldOfViewSpeed);
				}
				else if (obj.fieldOfView < 35f)
				{
					obj.fieldOfView = Mathf.MoveTowards(obj.fieldOfView, 35f, Time.deltaTime * fieldOfViewSpeed);
				}
			}
		}
		// Several actions can fire in one frame when the bullet crosses more than one threshold.
		// They run in list order, so the last ChangeTimeScale sets the final target.
		for (int j = 0; j < actions.Count; j++)
		{
			if (!actions[j].executed && actions[j].distanceToEnemy > distance)
			{
				DDebug.Log("Distance Target = " + distanceToTarget, LogTags.defaultTag);
				actions[j].Execute(this);
				actions[j].executed = true;
			}
		}
	}

	/// <summary>
	/// Global state is restored only if Start got past its first frame. Enemies are resumed here
	/// only while the camera is still attached, because the detach delegate has already resumed
	/// them otherwise.
	/// </summary>
	private void OnCancelAnim()
	{
		cancel = true;
		isAnimating = false;
		if (update)
		{
			update = false;
			Time.timeScale = 1f;
			MonoSingleton<PlayerManager>.instance.playerWeapon.EnableMuzzle = true;
			MonoSingleton<PlayerManager>.instance.PlayerSoundsEnabled = true;
			if (attachedCamera != null)
			{
				if (attachedCamera.transform.parent == base.transform)
				{
					MonoSingleton<PlayerManager>.instance.ResumeEnemies();
				}
				attachedCamera.transform.parent = null;
			}
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Recursively sets zero local position, identity rotation and unit scale on the transform and
	/// on every descendant.
	/// </summary>
	private void ResetAllTransforms(Transform root)
	{
		root.transform.localPosition = Vector3.zero;
		root.transform.localRotation = Quaternion.identity;
		root.transform.localScale = Vector3.one;
		foreach (Transform child in root.transform)
		{
			ResetAllTransforms(child);
		}
	}
}
