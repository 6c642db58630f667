/*
 * Plays slow-motion kill-cam sequences in response to enemy deaths, grenade blasts,
 * explosive-object hits and final target-board hits. Each trigger calls OnEnter, which spawns a
 * movie camera at the main camera's pose and switches off every child of the main camera's parent.
 * OnEnter also hides the HUD and sets the static anyIsPlaying flag that most handlers check before
 * starting. Final kills hand the movie camera to bullet or grenade prefabs. Other kills run
 * StandardKillCamAnim, an action sequence that ends by calling OnExit and then OnExitTimeScale.
 * waitingForExitTimeScale marks the gap between those two calls.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class CameraAnimations : MonoBehaviour
{
	/// <summary>
	/// Cleared by the CameraAnimations.DisableFinalKillCam event; when false, OnHitEnemy and
	/// OnGrenadeThrown never open the final kill cam.
	/// </summary>
	public bool finalKillCamEnabled = true;
	public GameObject killanimCameraPrefab;
	public GameObject uberEpicBulletCameraPrefab;
	public GameObject uberEpicGrenadeCameraPrefab;
	public GameObject uberEpicBulletPrefab;
	public SoundAsset bulletTimeSound;
	/// <summary>
	/// Divisor that turns a hit distance into the standard kill-cam duration: 45 units gives 0.5.
	/// </summary>
	const float cameraSpeed = 90f;
    /// <summary>
    /// Static, so it is shared by every instance. It is true from OnEnter until OnExit, and the
    /// enemy, target-board and barrel handlers return early while it is set.
    /// </summary>
    public static bool anyIsPlaying = false;
	
	/// <summary>
	/// Set by OnExit and cleared by OnExitTimeScale. A trigger arriving in between passes the old
	/// movie camera to ActionManager.AbortTarget before starting a new sequence.
	/// </summary>
	bool waitingForExitTimeScale;
	GameObject movieCamera;
	GameObject originalCamera;
	/// <summary>
	/// Children of the main camera's parent that were already inactive when OnEnter ran, so OnExit
	/// leaves them off.
	/// </summary>
	List<Transform> disabledCameras;
	AmbientSoundManager soundManager;
	/// <summary>
	/// Tells StartUberEpicBulletAnimation to clear enemiesInExplosionRadius after a kill cam
	/// started by an explosive object.
	/// </summary>
	bool onBarrelShot;
	/// <summary>
	/// Set by OnGrenadeThrown so LastEnemyKillCam takes the grenade branch; it is reset there.
	/// </summary>
	bool onGrenadeThrown;
	public static bool isUberEpicBulletPlaying = false;
	
	/// <summary>
	/// Must be non-null for an explosive-object hit to start a kill cam; this class only reads it.
	/// </summary>
	public Enemy lastEnemyInExplosionRadius;
	public List<Enemy> enemiesInExplosionRadius;
	bool immortalityApplied;
	
	void Start ()
	{
		// The main camera is looked up only when a kill-cam prefab is assigned, and OnEnter
		// depends on it.
		if (killanimCameraPrefab!=null)
		{
			originalCamera = GameObject.Find("Camera - Main");
			if (originalCamera == null)
				DDebug.LogError("Cant find Camera - Main");
		}
		// Unlike the gameplay events, this listener stays registered while the component is
		// disabled, until OnDestroy.
		EvtBase<EvtDelegate>.Register("CameraAnimations.DisableFinalKillCam", DisableFinalKillCam);
	}
	
	void OnEnable()
	{
		EvtBase<EvtDelegate<List<Enemy>, float, Transform>>.Register("HandGrenade.Explode", OnGrenadeThrown);
		EvtBase<EvtDelegate<Transform>>.Register("PlayerWeapon.ExplodingObjectHit", OnExplosiveBarrelShot);
		EvtBase<EvtDelegate<Enemy, float>>.Register("enemyDie", OnHitEnemy);
        EvtBase<EvtDelegate<AbstractTargetBoard>>.Register("ShootingRangeWave.willHitLastTargetEvent", OnHitTargetBoard);
	}
	
	void OnDisable()
	{
		EvtBase<EvtDelegate<List<Enemy>, float, Transform>>.Unregister("HandGrenade.Explode", OnGrenadeThrown);
		EvtBase<EvtDelegate<Transform>>.Unregister("PlayerWeapon.ExplodingObjectHit", OnExplosiveBarrelShot);
		EvtBase<EvtDelegate<Enemy, float>>.Unregister("enemyDie", OnHitEnemy);
        EvtBase<EvtDelegate<AbstractTargetBoard>>.Unregister("ShootingRangeWave.willHitLastTargetEvent", OnHitTargetBoard);
	}
	
	void DisableFinalKillCam ()
	{
		finalKillCamEnabled = false;
	}

	//****************************BULLET TIME KILL CORE*******************************//
	void OnEnter(GameObject cameraPrefab)
	{
		//bullet time version
		movieCamera = (GameObject)Instantiate(cameraPrefab);
		// The movie camera starts at the main camera's exact pose, so the sequence begins from the
		// player's current view.
		movieCamera.transform.position = originalCamera.transform.position;
		movieCamera.transform.rotation = originalCamera.transform.rotation;
		movieCamera.SetActive(true);
		
		// Disables every direct child of the main camera's parent, the main camera included, and
		// records the already-inactive ones in a fresh disabledCameras list for OnExit.
		EnableChildrens(originalCamera.transform.parent.gameObject, false, disabledCameras = new List<Transform>());
		
		UIManager.Instance.HideHUD();
		TimeScaleController.BulletTimeAnim = true;
		anyIsPlaying = true;
		
		// Continuous fire is stopped so the weapon does not keep shooting through the slow-motion
		// sequence.
		PlayerWeapon weaponScript = PlayerManager.instance.CameraControllerOwner.GetComponent<PlayerWeapon>();
		//Stop continuous shooting
		if (weaponScript.ContinousShooting) {
			weaponScript.ShootStop();
		}

		immortalityApplied = true;	
		
		if (soundManager == null) {
			soundManager = PlayerManager.instance.GetComponent<AmbientSoundManager>();			
		}
		
		if (bulletTimeSound!=null) {
			PlayerManager.instance.audioSource.PlayOneShot(bulletTimeSound.clip, bulletTimeSound.volume);
		}

	}

	/// <summary>
	/// Restores the main camera set, the HUD and a time scale of 1, then dispatches
	/// endBulletAnimation and EnableNavigation. The bullet-time flag stays on until OnExitTimeScale
	/// runs.
	/// </summary>
	void OnExit()
	{
		movieCamera.SetActive(false);
		// Passing disabledCameras makes EnableChildrens skip children that were inactive before
		// OnEnter.
		EnableChildrens(originalCamera.transform.parent.gameObject, true, disabledCameras);
		waitingForExitTimeScale = true;
		anyIsPlaying = false;
		UIManager.Instance.ShowHUD();
		TimeScale.scale = 1;
        Evt.Dispatch("endBulletAnimation");
		Evt.Dispatch("EnableNavigation");
	}
	
	/// <summary>
	/// Final step of the standard sequence: it turns off bullet time and clears the pending-exit
	/// flag.
	/// </summary>
	void OnExitTimeScale()
	{
		TimeScaleController.BulletTimeAnim = false;
		waitingForExitTimeScale = false;
		TimeScale.scale = 1;
		
		if (immortalityApplied)
		{
			immortalityApplied = false;
		}
	}
    /// <summary>
    /// Clears the static flag so a sequence cut short by destruction does not block other
    /// instances.
    /// </summary>
    void OnDestroy()
    {
        anyIsPlaying = false;
		EvtBase<EvtDelegate>.Unregister("CameraAnimations.DisableFinalKillCam", DisableFinalKillCam);
    }
	//****************************HIT ENEMY*************************************//
	
	void OnHitEnemy(Enemy enemy, float distance)
	{
		// Enemy deaths start a kill cam only when none is playing.
		if (anyIsPlaying) return;
		if (waitingForExitTimeScale)
		{
			waitingForExitTimeScale = false;
			ActionManager.AbortTarget(movieCamera);
		}
		
		if (!anyIsPlaying) 
		{
			// The mission check applies only when MainTask is a TaskKill; otherwise it is false.
			TaskKill killsMission = ChallengeBalance.instance.currentMission.MainTask as TaskKill;
			
			// The dying enemy is taken as the wave's last when the count reads 1, it is a regular
			// enemy and this is the last wave.
			bool enemyIsLastInWave = PlayerManager.instance.EnemiesLeftInCurrentWave == 1 && enemy.type == Enemy.Type.enemy 
					&& PlayerManager.instance.IsOnLastWave;			
			bool enemyIsLastEnemyInMissionTask = killsMission != null && killsMission.IsLastEnemyToKill(enemy);
			
			//verify ultimate kill cam conditions
			if (finalKillCamEnabled && (enemyIsLastInWave || enemyIsLastEnemyInMissionTask))
			{
				// The final kill cam takes priority over the boss or forced-animation check below.
				OnEnter(uberEpicBulletCameraPrefab);
				LastEnemyKillCam(enemy);
			}
			
			//verify simple kill cam conditions - should be present in all kinds of missions
			else if (enemy.boss || enemy.forceKillAnimation)
			{
				OnEnter(killanimCameraPrefab);
				// Duration scales with distance: an enemy 45 units away gives 45 / 90 = 0.5.
				StandardKillCam(enemy, distance/cameraSpeed);
			}
		}
	}
	
	
	/// <summary>
	/// Every final target-board hit plays the standard kill cam, aimed at and looking at the
	/// board's position and timed by its distance from the zoom camera.
	/// </summary>
	void OnHitTargetBoard(AbstractTargetBoard board)
	{
		if (anyIsPlaying) return;
		if (waitingForExitTimeScale)
		{
			waitingForExitTimeScale = false;
			ActionManager.AbortTarget(movieCamera);
		}
		if (!anyIsPlaying) 
		{
			float distance = Vector3.Distance(board.transform.position, PlayerManager.instance.cameraController.CameraZoomController.transform.position); 
			OnEnter(killanimCameraPrefab);
			Evt.Dispatch("OnHitTargetBoard");
			StandardKillCamAnim(board.transform.position, board.transform.position, distance/cameraSpeed);
		}
	}
	
	/// <summary>
	/// Plays the final bullet kill cam on lastEnemyInExplosionRadius; this path does not check
	/// finalKillCamEnabled.
	/// </summary>
	void OnExplosiveBarrelShot (Transform barrel)
	{
		if (anyIsPlaying || !lastEnemyInExplosionRadius)
			return;
		if (waitingForExitTimeScale)
		{
			waitingForExitTimeScale = false;
			ActionManager.AbortTarget(movieCamera);
		}
		if (!anyIsPlaying) 
		{
			onBarrelShot = true;
			OnEnter(uberEpicBulletCameraPrefab);
			LastEnemyKillCam(lastEnemyInExplosionRadius);
		}
	}
	
	/// <summary>
	/// Opens the grenade kill cam for the first hit enemy that the blast will kill and that counts
	/// as the last of the wave or the mission, then stops looking.
	/// </summary>
	void OnGrenadeThrown(List<Enemy> enemiesHit, float damage, Transform grenade)
	{
		foreach (Enemy enemy in enemiesHit) 
		{
			Enemy enemyScript = enemy.gameObject.GetComponent<Enemy>();
			
			// Predicts the kill before the damage lands: 40 hp against 50 damage gives -10, so it
			// counts.
			if (enemyScript != null && enemyScript.alive && enemyScript.currentHp - damage <= 0)
			{
				//last enemy kill
				TaskKill killsMission = ChallengeBalance.instance.currentMission.MainTask as TaskKill;				
				
				// Uses <= enemiesHit.Count because one blast may kill several enemies: with 3 left
				// and 3 hit, this counts as the last wave kill.
				bool enemyIsLastInWave = PlayerManager.instance.EnemiesLeftInCurrentWave <= enemiesHit.Count && enemyScript.type == Enemy.Type.enemy 
						&& PlayerManager.instance.IsOnLastWave;			
				bool enemyIsLastEnemyInMissionTask = killsMission != null && killsMission.IsLastEnemyToKill(enemyScript);
				
				if (finalKillCamEnabled && (enemyIsLastInWave || enemyIsLastEnemyInMissionTask))
				{
					// The flag must be set before LastEnemyKillCam, which reads it to choose the
					// grenade branch.
					onGrenadeThrown = true;
					OnEnter(uberEpicGrenadeCameraPrefab);
					LastEnemyKillCam(enemyScript, grenade);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Aims at the neck bone when it is found, else at the enemy root, and keeps the body in the
	/// scene for the shot.
	/// </summary>
	void LastEnemyKillCam (Enemy enemy, Transform grenade = null)
	{
		GameObject target = enemy.gameObject.FindGameObjectWithNameInChilds("Base HumanNeck");
		GameObject shootNotification = enemy.gameObject.FindGameObjectWithNameInChilds("shootNotification");
		shootNotification.SetActive(false);
		enemy.removeBodyAfterDeath = false;
		if (!onGrenadeThrown)
		{
			StartUberEpicBulletAnimation(target == null ? enemy.transform : target.transform);
		}
		else
		{
			onGrenadeThrown = false;
			StartUberEpicGrenadeAnimation(target == null ? enemy.transform : target.transform, grenade);
		}
	}
	
	/// <summary>
	/// Spawns the cinematic bullet at the weapon's zoomed-out bullet source, heading for the first
	/// recorded hit point, with the movie camera's SmoothCameraMove attached to it.
	/// </summary>
	void StartUberEpicBulletAnimation (Transform target)
	{
		PlayerManager.instance.playerWeapon.ForceCorrectPositionForKillCam();
		UberEpicBullet bullet = ((GameObject)Instantiate(uberEpicBulletPrefab)).GetComponent<UberEpicBullet>();
		bullet.transform.position = PlayerManager.instance.playerWeapon.ZoomedOutBulletSourcePosition;
		bullet.bulletTargetPosition  = PlayerManager.instance.playerWeapon.LastBulletHitPosition[0];
		bullet.attachedCamera = movieCamera.GetComponent<SmoothCameraMove>();
		bullet.enemy = target;
		if (onBarrelShot)
		{
			enemiesInExplosionRadius = null;
			onBarrelShot = false;
		}
		Evt.Dispatch("CameraAnimations.OnLastEnemyKillCam");
	}
	
	/// <summary>
	/// The grenade cam is driven by the UberEpicGrenade component on the movie camera; here it only
	/// receives the target and the grenade's position.
	/// </summary>
	void StartUberEpicGrenadeAnimation(Transform target, Transform grenade)
	{
		PlayerManager.instance.playerWeapon.ForceCorrectPositionForKillCam();
		movieCamera.GetComponent<UberEpicGrenade>().enemy = target;
		movieCamera.GetComponent<UberEpicGrenade>().grenadePosition = grenade.position;
		Evt.Dispatch("CameraAnimations.OnLastEnemyKillCam");
	}
	
	/// <summary>
	/// Dispatches OnHitStart and runs the standard sequence aimed at the neck bone, or 1 unit above
	/// the enemy root when no bone is found. The look-at point equals the target.
	/// </summary>
	void StandardKillCam(Enemy enemy, float time)
	{	
		GameObject target = enemy.gameObject.FindGameObjectWithNameInChilds("Base HumanNeck");
		GameObject shootNotification = enemy.gameObject.FindGameObjectWithNameInChilds("shootNotification");
		if (shootNotification!=null)
			shootNotification.SetActive(false);
		
		Vector3 targetPosition = ( target!=null ? target.transform.position : enemy.transform.position + Vector3.up);
        Vector3 lookAtPoint = (target == null ? enemy.transform.position + Vector3.up : target.transform.position + Vector3.up * 0f);
        
        Evt.Dispatch("OnHitStart");
		
		StandardKillCamAnim(targetPosition, lookAtPoint, time);
	}
	
	void StandardKillCamAnim(Vector3 targetPosition, Vector3 lookAtPoint, float time)
	{	
		//START STANDARD KILL CAM
		
		Vector3 sourcePosition = movieCamera.transform.position;
		// forwardCCS spans from the camera to the target, and its length drives both the camera
		// points and the timings below.
		Vector3 forwardCCS = targetPosition-sourcePosition;
		Vector3 rightCCS  = Vector3.Cross(forwardCCS, Vector3.up) * (Random.Range(0,2)==0 ? 1 : -1);
		rightCCS.Normalize();
		Vector3 forwardZetCCS = forwardCCS;
		forwardZetCCS.Normalize();
		
		// Point A stops 3 units short of the target along the view line and 0.3 units up. For a
		// target 30 units ahead, A is 27 units out, and B, one unit further, is 2 units short.
		Vector3 cameraPoint_A = sourcePosition + forwardCCS + Vector3.up*.3f + rightCCS*0 - forwardZetCCS*3;
		Vector3 cameraPoint_B = cameraPoint_A + forwardZetCCS;
		
		// Time starts frozen at 0; the first stage then eases it from 0.3 down to 0.01.
		float destTimeScale = 0.01f;
		float startTimeScale = 0.3f;
		TimeScale.scale = 0;
		
		//Move CAMERA
		float descTime1 = time * (Mathf.Max(1, (forwardCCS - forwardZetCCS*0.5f).magnitude) / forwardCCS.magnitude);
		// descTime1 scales time by the distance to a point 0.5 units short of the target over the
		// full distance, with that first distance floored at 1. At 45 units and time 0.5 it is
		// about 0.494; a target 0.8 units away gives 1.25 times time.
		ActionInterval moveDesc1 = new MoveTo(cameraPoint_A, descTime1 * 1f);
		ActionInterval lookAt1 = new UpdateValue(0, 1, descTime1, delegate (float timeRate) 
		{
			movieCamera.transform.LookAt(lookAtPoint);
		});
		ActionInterval timeScale1 = new EaseSine01Concave(
			new UpdateValue(0, 1, descTime1, delegate (float timeRate)
			{
				TimeScale.scale = startTimeScale * (1-timeRate) + destTimeScale * timeRate;
			})
		);
		
		// Stage 1 moves to A while facing the look-at point and easing the time scale down.
		ActionInterval animation1 = new Simultaneity (moveDesc1, lookAt1, timeScale1); 
		
		
		//Move CAMERA
		float moveTime = time * 0.5f / (forwardCCS).magnitude;
		// moveTime shrinks with distance: time 0.5 over 45 units gives 0.5 * 0.5 / 45, about
		// 0.0056.
		ActionInterval move = new MoveTo(cameraPoint_B, moveTime);
		ActionInterval lookAt2 = new UpdateValue(0, 1, moveTime, delegate (float timeRate) 
		{
			movieCamera.transform.LookAt(lookAtPoint);
		});
		
		ActionInterval animation2 = new Simultaneity (move, lookAt2);
		
		// dieTimeScale sets the death time scale and, through the 0.9 and 0.7 factors, the lengths
		// of the following look-at and return stages.
		float dieTimeScale = 0.4f;

		Call setKillTimeScale = new Call (	delegate () {
			TimeScale.scale = dieTimeScale;
		});
		
		ActionInterval lookAt3 = new UpdateValue(0, 1, dieTimeScale * 0.9f, delegate (float timeRate) 
		{
			movieCamera.transform.LookAt(lookAtPoint);
		});
		
		
		// The return takes 0.28: 0.084 for the first half of the path back with ease-in, and 0.196
		// for the second half with ease-out.
		float returnTime = dieTimeScale * 0.7f;
		ActionInstant sh1 =  new Call (delegate () {
			UIManager.Instance.ShowSwipeHUDControls();
		});
		
		ActionInterval move2desc = new EaseExponentialIn(
			new UpdateValue(0, 0.5f, returnTime * 0.3f, delegate (float timeRate) 
			{
				movieCamera.transform.position = Vector3.Lerp(cameraPoint_B, sourcePosition, timeRate);
			})
		);
		ActionInterval move2asc =  new EaseExponentialOut(
			new UpdateValue(0.5f, 1, returnTime * 0.7f, delegate (float timeRate) 
			{ 
				movieCamera.transform.position = Vector3.Lerp(cameraPoint_B, sourcePosition, timeRate);
			})
		);
		
		// Over the second half, t runs from 0 to 1 while each container child slerps toward the
		// rotation of the same-named object under the main camera's parent. The view therefore
		// matches it when OnExit swaps the cameras.
		ActionInterval rotation = new UpdateValue(0.5f, 1, returnTime * 0.7f, delegate (float timeRate) 
		{ 
			float t = (timeRate - 0.5f) * 2;
			GameObject c = movieCamera.FindGameObjectWithNameInChilds("container");
			foreach (Transform child in c.transform) {
				GameObject t2 = originalCamera.transform.parent.gameObject.FindGameObjectWithNameInChilds(child.gameObject.name);
				child.rotation = Quaternion.Slerp(child.rotation, t2.transform.rotation, t);
			}
		});
		ActionInterval rotate = new Simultaneity(move2asc, rotation); 
		
		
		ActionInstant exit1 = new Call (OnExit);
		ActionInterval timeScaleExit = new UpdateValue(dieTimeScale, 1, 0.15f, delegate (float timeRate) 
		{ 
			TimeScale.scale = timeRate;
		}, true);
		ActionInstant exit2 =  new Call (OnExitTimeScale);
		
		Call disablePlayerCaps =  new Call (delegate () {
			PlayerManager.instance.PauseEnemies();
		});
		Call enablePlayerCaps =  new Call (delegate () {
			PlayerManager.instance.ResumeEnemies();
		});
		
		// The order is: pause enemies, approach, short push, resume enemies, death time scale,
		// held look-at, first return half, swipe HUD, second half with rotation, OnExit, ramp from
		// 0.4 to 1 over 0.15, then OnExitTimeScale.
		Action animation = new Sequence(disablePlayerCaps, animation1, animation2, enablePlayerCaps, setKillTimeScale, lookAt3, move2desc, sh1, rotate, exit1, timeScaleExit, exit2);
		// The sequence runs on the movie camera, which is the object the handlers pass to
		// ActionManager.AbortTarget.
		animation.Start(movieCamera);
		
	}
	
	/// <summary>
	/// Acts on direct children only. Disabling records children that are already inactive and
	/// enabling skips any recorded child, so a disable-then-enable round trip restores the earlier
	/// state.
	/// </summary>
	void EnableChildrens(GameObject obj, bool enable, List<Transform> objectsAlreadyDisabled)
	{
		// A null list on disable is replaced by a local list that the caller never sees.
		if (!enable && objectsAlreadyDisabled == null)
			objectsAlreadyDisabled = new List<Transform>();
		foreach (Transform child in obj.transform)
		{
			if (!enable && !child.gameObject.activeSelf)
				objectsAlreadyDisabled.Add( child );
			else if (enable && objectsAlreadyDisabled != null && objectsAlreadyDisabled.Contains(child))
				continue;
			child.gameObject.SetActive(enable);
		}
	}
}
