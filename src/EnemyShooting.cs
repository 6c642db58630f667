/*
 * Plans and plays an enemy's gunfire as a timeline of timed actions. AddShootingActions and
 * AddOtherActivities append entries to shootingActions, such as aim waits, hitting or missing
 * shots, delays, reloads, taunts and idle spans. They pick which shots hit from randomized gaps in
 * planned time. Update counts each entry down and ApplyCurrentAction performs it, firing pooled
 * bullets, a particle ray, or a thrown grenade or rocket whose damage lands later. Balance objects
 * can override the inspector tuning values. PredictHit sends the time to the next hit to an
 * on-screen notifier, and the endBulletAnimation event turns an upcoming hit into a miss.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityHelpers;

/// <summary>
/// Enemy is required because Awake caches it and most scheduling and firing code dereferences it
/// without a null check.
/// </summary>
[RequireComponent( typeof( Enemy ) )]
public class EnemyShooting : MonoBehaviour
{
	/// <summary>
	/// Lifetime in seconds of each instantiated grenade or rocket; InstantiateGrenadeOrRpgMissle
	/// schedules its destruction with this delay whether or not it reached the target.
	/// </summary>
	private const float bulletDestroyTime = 60;

	/// <summary>
	/// In series mode AddShootingActions inserts a SERIE_DELAY once serieTime exceeds
	/// SerieDuration. The mode also selects which SetCurrentAnim overload the shoot animation uses.
	/// </summary>
	public ShootingMode shootingMode = ShootingMode.constantly;

	public GameObject bullet;
	/// <summary>
	/// Either thrower flag makes every planned shot a SHOOT_AND_HIT in AddShootAction, and sends
	/// EmitBullet down the throw-and-instantiate path instead of pooled bullets.
	/// </summary>
	public bool grenadeThrower = false;
	public bool bazookaThrower = false;
	/// <summary>
	/// With the ray enabled, Start instantiates bullet once under the spawn point, and each shot
	/// repositions that copy and replays its ParticleSystem.
	/// </summary>
	public bool _continousRay = false;
	/// <summary>
	/// A kamikaze thrower disables its own components and hides itself 0.25 s after a throw, then
	/// destroys itself after 2 s.
	/// </summary>
	public bool kamikaze = false;

	/// <summary>
	/// Seconds of planned action time before the first hit, drawn as Random.Range(StartHitMin,
	/// StartHitMax) when a new timeline begins.
	/// </summary>
	public float startHitMin = 0;
	public float startHitMax = 0.5f;
	/// <summary>
	/// Gap range for the hits after the first one. ContinueHitMin also sets a grace period in
	/// EmitBullet: every shot within that many seconds of damageTakenTimer misses.
	/// </summary>
	public float continueHitMin = 3;
	public float continueHitMax = 10;

	/// <summary>
	/// The delay between planned shots is 1 / ShotsPerSecond, e.g. 10 gives a 0.1 s WAIT_FOR_SHOOT
	/// after each shot.
	/// </summary>
	public float shotsPerSecond = 10;
	public float delayBetweenSeries = 0.3f;
	public float serieDuration = 0.5f;
	public float accurancy = 1;
	/// <summary>
	/// Half-width of the random offset added on each axis to the aim point of non-sniper shots.
	/// </summary>
	public float spread = 0.2f;
	public float startDelay = 0.2f;
	/// <summary>
	/// Values above 1 spawn that many pooled bullets per shot, but damage is still applied once per
	/// shot.
	/// </summary>
	public int bulletsPerShoot = 1;

	public float damage = 0.5f;
	/// <summary>
	/// AddReloadAction inserts a RELOAD after this many planned shots, e.g. 10 means after the
	/// tenth.
	/// </summary>
	public int magCapacity = 10;
	public bool reloadingEnabled = true;
	public float reloadingDuration = 3f;

	/// <summary>
	/// ResetTarget looks up the object with this tag and aims at its child named "Camera - Main",
	/// so both must exist when Awake runs.
	/// </summary>
	public string oponentTag = "Player";

	/// <summary>
	/// Launch angle in degrees for thrown missiles. Values strictly between -1 and 1 make a
	/// straight MoveTowards flight; other values make an arc.
	/// </summary>
	public float grenadeAngle = 20;

	/// <summary>
	/// Delay after the throw animation starts before the missile object is spawned.
	/// </summary>
	public float grenadeThrowDelay = 0.5f;

	/// <summary>
	/// Length given to the throw animation; its stop callback runs 0.2 s before this.
	/// </summary>
	public float throwTime = 1.5f;

	public float bulletVelocity = 40f;

	public GameObject bulletSpawnPointPrefab;
	public GameObject bulletSpawnPointPrefabAlt;

	public WeaponSoundsSet weaponSounds;

	/// <summary>
	/// The planned timeline. Entries are only appended, except for the full clear in
	/// RemoveShootingActions; currentShootingActionNumber indexes the one being played.
	/// </summary>
	List<EnemyShootingAction> shootingActions = new List<EnemyShootingAction>();

	int currentShootingActionNumber = 0;
	EnemyShootingAction currentShootingAction = null;
	float currentShootingActionDuration = 0, totalTime = 0, totalTimeLapsed = 0;
	/// <summary>
	/// Planned (not real) seconds since the last SHOOT_AND_HIT, summed from queued durations. -1
	/// means no shooting has been planned since the last reset.
	/// </summary>
	float _timeSinceHit = -1;
    [HideInInspector]
    public float nextHitTime = -1;
	/// <summary>
	/// Seconds until the next planned hit, or -1 when none is queued. PredictHit sets it and Update
	/// decrements it each frame.
	/// </summary>
	float predictedHitTime = -1;

	/// <summary>
	/// Cap on one planning chunk. Endless shooting appends another chunk of this length whenever
	/// the timeline runs low.
	/// </summary>
	float endlessShootingPeriods = 25f;

	public bool endlessShooting = false;

	bool started;

    public bool HasCustomTarget
    {
        get { return hasCustomTarget; }
    }

    /// <summary>
    /// Returns def when the enemy uses custom balance. Otherwise it picks a balance source in this
    /// order: thrower balance (for throwers, if set), challenge enemy balance, then the enemy's own
    /// balance unless it is a boss. No source also gives def. Listed names map to dedicated getters
    /// and any other name goes through balance.Get. Example: a grenade thrower with balanceThrower
    /// set reads "damage" from balanceThrower.GetDamage(), ignoring the inspector value.
    /// </summary>
    private float GetBalanceValue(string prop, float def)
    {
        if (enemy.customBalance)
            return def;

		var balance = (bazookaThrower || grenadeThrower) && ChallengeBalance.instance.balanceThrower != null
					? ChallengeBalance.instance.balanceThrower
					: ChallengeBalance.instance.balanceEnemy != null
						? ChallengeBalance.instance.balanceEnemy
						: enemy.balance != null && !enemy.boss
							? enemy.balance
							: null;

		if ( balance == null )
			return def;

		switch ( prop )
		{
			case "serieDuration": return balance.GetSerieDuration();
			case "delayBetweenSeries": return balance.GetDelayBetweenSeries();
			case "accurancy": return balance.GetAccuracy();
			case "startDelay": return balance.GetStartDelay();
			case "damage": return balance.GetDamage();
			case "reloadingDuration": return balance.GetReloadingDuration();
			case "bulletVelocityGrenade": return balance.GetBulletVelocityGrenade();
			case "bulletVelocityRPG": return balance.GetBulletVelocityRPG();
			case "shotsPerSecond": return balance.GetShotsPerSecond();

			case "startHitMin": return balance.GetStartHitMin();
			case "startHitMax": return balance.GetStartHitMax();
			case "continueHitMin": return balance.GetContinueHitMin();
			case "continueHitMax": return balance.GetContinueHitMax();
		}

		return balance.Get(prop, def);
	}

	/// <summary>
	/// Passes the field of the same name as the fallback, so each property's string must match its
	/// field name and, where listed, the switch case above.
	/// </summary>
	float Get(string prop)
	{
		return GetBalanceValue(prop, SystemExtensions.GetValue<float>(this, prop));
	}

    public float ShotsPerSecond
	{
		get
		{
			return Get("shotsPerSecond");
		}
	}


	public float SerieDuration
	{
		get
		{
			return Get("serieDuration");
		}
    }

	public float DelayBetweenSeries
	{
		get
		{
			return Get("delayBetweenSeries");
		}
    }

	public float Accurancy
	{
		get
		{
			return Get("accurancy");
		}
    }

	public float StartDelay
	{
		get
		{
			return Get("startDelay");
		}
    }

	public float Damage
	{
		get
		{
			// Scaled by the enemy's modifier, e.g. 0.5 base damage with a modifier of 2 deals 1.
			return Get("damage") * enemy.DamageModifier;
		}
    }

	public float ReloadingDuration
	{
		get
		{
			return Get("reloadingDuration");
		}
    }

	public float BulletVelocity
	{
		get
		{
			// Grenade takes precedence when both thrower flags are set; a non-thrower reads
			// "bulletVelocity", which only balance.Get can override.
			return grenadeThrower ? Get("bulletVelocityGrenade") :
				   bazookaThrower ? Get("bulletVelocityRPG") :
				   Get("bulletVelocity");
		}
	}

	public float StartHitMin
	{
		get
		{
			return Get("startHitMin");
		}
	}

	public float StartHitMax
	{
		get
		{
			return Get("startHitMax");
		}
	}

	public float ContinueHitMin
	{
		get
		{
			return Get("continueHitMin");
		}
	}

	public float ContinueHitMax
	{
		get
		{
			return Get("continueHitMax");
		}
	}


    /// <summary>
    /// Hidden fallbacks for the "bulletVelocityRPG" and "bulletVelocityGrenade" lookups; Awake
    /// copies bulletVelocity into both.
    /// </summary>
    [HideInInspector]
    public float bulletVelocityRPG = 0;
    [HideInInspector]
    public float bulletVelocityGrenade = 0;

    private Enemy enemy = null;
    GameObject bulletSpawnPoint = null;
    GameObject bulletSpawnPointAlt = null;
    /// <summary>
    /// Counts planned shots since the last planned reload, not bullets actually fired.
    /// </summary>
    int firedShoots = 0;
    bool _isReloading = false;
    /// <summary>
    /// Taunt opportunities to skip before the next taunt. It starts random in 0..14 and is reset to
    /// 7..14 after each taunt.
    /// </summary>
    int tauntCounter = 0;
    int tauntFrequencyMin = 7;
    int tauntFrequencyMax = 15;
    /// <summary>
    /// Time.time when a hit was last cancelled (or Awake ran). EmitBullet forces misses for
    /// ContinueHitMin seconds after it.
    /// </summary>
    float damageTakenTimer = 0;

    public MortalGameObject Oponent
    {
        get { return _oponent; }
    }

    private Transform _oponentHead;

    public Transform OponentHead
    {
        get { return _oponentHead; }
    }

    MortalGameObject _oponent;

    bool _isThrowing = false;

    /// <summary>
    /// Added to the aim transform's position for every shot and missile.
    /// </summary>
    Vector3 _oponentHeadOffset;

    bool hasCustomTarget = false;

    AnimationStateController anim = null;
    AudioSource audioSource;
    EnemyHitting enemyHitting;
    float shootingTime;

    /// <summary>
    /// Overrides both the planned hit/miss choice and the post-damage grace period in EmitBullet.
    /// </summary>
    public bool AlwaysHitTheTarget { get; set; }

    public bool isReloading
    {
        get { return _isReloading; }
    }

    public bool isThrowing
    {
        get { return _isThrowing; }
    }

    public bool Started
    {
        get { return started; }
    }

    ShootNotificationSetter shootNotification = null;

    /// <summary>
    /// Selects StartHitMax or ContinueHitMax as the limit in CanActionDisturbShootingTimes.
    /// </summary>
    bool _beforeFirstHit = true;

    Fx_MuzzleFlash muzzleFlash;

    public void Awake()
    {
        // Caches components and the default target. Each spawn point prefab is instantiated and
        // parented under its gun bone.
        enemy = gameObject.GetComponent<Enemy>();
        bulletVelocityRPG = bulletVelocity;
        bulletVelocityGrenade = bulletVelocity;

        damageTakenTimer = Time.time;

        anim = GetComponent<AnimationStateController>();

        if ( anim == null ) anim = GetComponentInChildren<AnimationStateController>();

        enemyHitting = GetComponent<EnemyHitting>();

        // Random start staggers the first taunt among enemies spawned together.
        tauntCounter = UnityEngine.Random.Range( 0, tauntFrequencyMax );

        ResetTarget();

        if ( bulletSpawnPointPrefab )
        {
            bulletSpawnPoint = GameObject.Instantiate( bulletSpawnPointPrefab );

            GameObject bone = gameObject.FindGameObjectWithNameInChilds( "Gun_bone" );
            Transform t = bulletSpawnPoint.transform;
            // Parenting through Transform.parent keeps the world pose, so the prefab's local
            // position, scale and rotation are saved first and reapplied relative to the bone.
            Vector3 realPos = t.localPosition;
            Vector3 scale = t.localScale;
            Quaternion realRot = t.localRotation;
            t.parent = bone.transform;
            t.localPosition = realPos; t.localScale = scale; t.localRotation = realRot;

            // Start finds the spawn point again by this exact name, so it must not change.
            bulletSpawnPoint.name = "bulletSpawnPoint";
        }


        if ( bulletSpawnPointPrefabAlt )
        {
            bulletSpawnPointAlt = GameObject.Instantiate( bulletSpawnPointPrefabAlt );
            // With an alternate spawn point, bullet is replaced by a scene copy of the prefab
            // before any missile is cloned from it.
            bullet = GameObject.Instantiate( bullet );

            GameObject bone = gameObject.FindGameObjectWithNameInChilds( "Gun_bone_alt" );
            Transform t = bulletSpawnPointAlt.transform;
            Vector3 realPos = t.localPosition;
            Vector3 scale = t.localScale;
            Quaternion realRot = t.localRotation;
            t.parent = bone.transform;
            t.localPosition = realPos; t.localScale = scale; t.localRotation = realRot;

            bulletSpawnPointAlt.name = "bulletSpawnPointAlt";
        }
    }

	/// <summary>
	/// Shared by every instance and looked up once; spawned missiles are parented to the scene
	/// object named "Dynamic".
	/// </summary>
	static Transform dynamicNode = null;
	public void Start()
	{
		// Relies on Awake having created bulletSpawnPoint when the continuous ray is enabled.
		audioSource = gameObject.SafeComponent<AudioSource>();

		if ( _continousRay )
		{
			bullet = GameObject.Instantiate( bullet );
			bullet.transform.parent = bulletSpawnPoint.transform;
			bullet.transform.localPosition = Vector3.zero;
			bullet.transform.position = Vector3.zero;
    	}

		if(dynamicNode == null)
			dynamicNode = GameObject.Find("Dynamic").transform;

		// Looks up spawn points by name among the children, which also picks up points that were
		// already in the hierarchy without a prefab.
		bulletSpawnPoint = gameObject.FindGameObjectWithNameInChilds( "bulletSpawnPoint" );
		bulletSpawnPointAlt = gameObject.FindGameObjectWithNameInChilds( "bulletSpawnPointAlt" );

		muzzleFlash = gameObject.GetComponent<Fx_MuzzleFlash>();

		// Cached shot interval; RemoveShootingActions zeroes it and AddShootDelayAction recomputes
		// it on the next use.
		shootingTime = 1/ShotsPerSecond;
		shootNotification = gameObject.GetComponentInChildren<ShootNotificationSetter>();

		// Paired with the unregister in OnDestroy so the static event never calls into a destroyed
		// component.
		RegisterEvents();
    }

    public void OnDestroy()
    {
        UnregisterEvents();
    }

    public void RegisterEvents()
    {
		EvtBase<EvtDelegate>.Register( "endBulletAnimation", MissNearbyHitAction );
    }

    public void UnregisterEvents()
    {
		EvtBase<EvtDelegate>.Unregister( "endBulletAnimation", MissNearbyHitAction );
    }

    public void SetCustomTarget( int index, Vector3 aimOffset )
    {
        // An invalid index or an entry missing its target or aim point only logs; the current
        // target stays in place.
        if ( index < CustomEnemyTargets.targets.Count && index >= 0 )
        {
            if ( CustomEnemyTargets.targets[index].target != null && CustomEnemyTargets.targets[index].aimPosition != null )
            {
                _oponent = CustomEnemyTargets.targets[index].target;
                _oponentHead = CustomEnemyTargets.targets[index].aimPosition;
                _oponentHeadOffset = aimOffset;
                hasCustomTarget = true;
            }
            else DDebug.LogError( "Custom target " + index + " doesn't exist", LogTags.gameplay );
        }
        else DDebug.LogError( "Custom target " + index + " doesn't exist", LogTags.gameplay );
    }

    public void SetCustomTarget( MortalGameObject target, Vector3 aimOffset )
    {
        _oponent = target;
        // The target's own transform serves as the aim point, with aimOffset added at fire time.
        _oponentHead = target.transform;
        _oponentHeadOffset = aimOffset;
        hasCustomTarget = true;
    }

    public void ResetTarget()
    {
        // Throws if no object carries oponentTag or it lacks the camera child, because neither
        // lookup result is checked.
        GameObject oponentHeadObject = GameObject.FindWithTag( oponentTag );
        GameObject go = oponentHeadObject.FindGameObjectWithNameInChilds( "Camera - Main" );
        _oponentHead = go.transform;

        _oponent = oponentHeadObject.GetComponent(typeof(MortalGameObject)) as MortalGameObject;
        _oponentHeadOffset = Vector3.zero;

        hasCustomTarget = false;
    }

    public void StartShooting()
    {
        // Passing true lets the timeline leave an idle entry; otherwise TryToSetNextAction never
        // steps from NOT_SHOOTING into shooting.
        started = true;
		TryToSetNextAction( true );

		// A looping (non-single) shoot sound plays once for the whole burst here; single-shot
		// sounds are played per bullet in EmitBullet.
		if ( this != null && gameObject != null && weaponSounds != null && weaponSounds.shootSounds != null && weaponSounds.shootSounds.Length > 0 && !weaponSounds.shootSoundIsSingle )
		{
			AudioClip shootClip = weaponSounds.shootSounds[UnityEngine.Random.Range( 0, weaponSounds.shootSounds.Length )];
			if ( shootClip != null )
			{
				audioSource.clip = shootClip;
				audioSource.Play();
			}
		}
    }

    public void StopShooting()
    {
		// The echo plays only when shooting was actually running, so repeated stops stay silent.
		if ( started && weaponSounds != null && weaponSounds.echoSounds != null && weaponSounds.echoSounds.Length > 0 && audioSource != null )
		{
			AudioClip echoClip = weaponSounds.echoSounds[UnityEngine.Random.Range( 0, weaponSounds.echoSounds.Length )];
			if ( echoClip != null )
			{
				audioSource.PlayOneShot( echoClip );
			}
		}

        started = false;

        // A reload in progress keeps its animation state; StopReloading clears it later.
        if ( !isReloading && anim != null ) anim.stateAction = " ";

        // A living enemy skips ahead to its next idle entry so the plan can resume later; a dead
        // one has the whole timeline cleared.
        if ( enemy != null && enemy.alive )
            SetNextActionIdle();
        else RemoveShootingActions();

		if ( weaponSounds != null && weaponSounds.shootSounds != null && weaponSounds.shootSounds.Length > 0 && !weaponSounds.shootSoundIsSingle && audioSource != null )
		{
			audioSource.Stop();
		}
    }

    public void AddOtherActivities(float period)
    {
        // Queues an idle span. Planned time since the last hit grows only if shooting was planned
        // before.
        AddToActionsList(EnemyShootingActionType.NOT_SHOOTING, period);
        totalTime += period;
    }

    public void AddShootingActions(float period)
    {
		// The first chunk after a reset schedules the first hit within [StartHitMin, StartHitMax).
		if ( _timeSinceHit < 0 )
        {
            _beforeFirstHit = true;
			nextHitTime = UnityEngine.Random.Range( StartHitMin, StartHitMax );
			_timeSinceHit = 0;
        }

        float periodSum = 0;
        float serieTime = 0;

        // -1 requests endless shooting, planned 25 s at a time and refilled by TryToSetNextAction
        // and PredictHit.
        if (period == -1)
        {
            endlessShooting = true;
            period = endlessShootingPeriods;
        }

        period = Mathf.Min(period, endlessShootingPeriods);

		float d = AddStartingShootDelayAction();

		periodSum += d;
		serieTime += d;
		totalTime += d;

		// Each pass queues one shot followed by exactly one pause: reload, taunt, series pause or
		// plain shot delay, in that priority. After a reload or taunt the next shot follows with
		// no shot delay. Only shot delays and the aim wait advance serieTime.
		while ( periodSum < period )
        {
            AddShootAction();

			float delayTime;

            float reloadTime = AddReloadAction();
			if ( reloadTime > 0)
			{
				periodSum += reloadTime;
				totalTime += reloadTime;
				continue;
			}

            // Allies never taunt.
            if (enemy.type != Enemy.Type.ally)
            {
				if ( (delayTime = AddTauntAction()) > 0 )
				{
					periodSum += delayTime;
					totalTime += delayTime;
					continue;
				}
			}

			if ( shootingMode == ShootingMode.series && serieTime > SerieDuration )
			{
				float a = AddSerieDelayAction();
				periodSum += a;
				totalTime += a;
				serieTime = 0;
				continue;
			}

			float a2  = AddShootDelayAction();
			periodSum += a2;
			serieTime += a2;
			totalTime += a2;
		}

		// The loop can overshoot the requested period; the excess is cut from the last entry.
		// Example: period 2 and periodSum 2.3 shorten the last entry by 0.3 s.
		shootingActions[shootingActions.Count - 1].duration -= periodSum - period;
		totalTime -= periodSum - period;
	}

	private void AddToActionsList(EnemyShootingActionType actionType, float period)
    {
		// Hits reset the planned time since the last hit. Idle time counts only once planning has
		// begun (value >= 0). Every other type adds its duration, which is 0 for shots.
		if ( actionType == EnemyShootingActionType.SHOOT_AND_HIT )
			_timeSinceHit = 0;
		else if ( actionType == EnemyShootingActionType.NOT_SHOOTING )
		{
			if ( _timeSinceHit >= 0 )
				_timeSinceHit += period;
		}
		else
			_timeSinceHit += period;

        shootingActions.Add(new EnemyShootingAction(actionType, period));
    }

    private bool CanActionDisturbShootingTimes(float actionDuration)
    {
        // True when the action would push planned time past the current maximum hit gap. Example:
        // _timeSinceHit 8, ContinueHitMax 10 and a 3 s reload give 11 > 10, so the reload is
        // skipped.
        if (_timeSinceHit + actionDuration > (_beforeFirstHit ? StartHitMax : ContinueHitMax))
            return true;
        return false;
    }

    private bool AddShootAction()
    {
		// Throwers always hit; other shooters hit once planned time passes nextHitTime, after
		// which a fresh gap is drawn.
		if ( _timeSinceHit > nextHitTime || grenadeThrower || bazookaThrower )
        {
            AddToActionsList(EnemyShootingActionType.SHOOT_AND_HIT, 0);
			nextHitTime = UnityEngine.Random.Range( ContinueHitMin, ContinueHitMax );
            _beforeFirstHit = false;

            return true;
        }

        AddToActionsList(EnemyShootingActionType.SHOOT_AND_MISS, 0);
        return false;
    }

    private float AddTauntAction()
    {
        // Taunts happen only during endless shooting and only if the enemy has a taunt animation.
        // The counter decreases only when the taunt would fit within the hit window.
        if (enemyHitting != null && endlessShooting && enemyHitting.HasTauntAnimation)
        {
            float duration = enemyHitting.CurrentTauntVariantAnimDuration;
            if (CanActionDisturbShootingTimes(duration))
                return 0;

            tauntCounter--;
            if (tauntCounter < 0)
            {
                AddToActionsList(EnemyShootingActionType.TAUNT, duration);
                tauntCounter = UnityEngine.Random.Range( tauntFrequencyMin, tauntFrequencyMax );

                return duration;
            }
        }

        return 0;
    }

    private float AddReloadAction()
    {
        if (!reloadingEnabled)
            return 0;

        // The window check comes before counting, so a skipped reload also leaves firedShoots
        // unchanged and is retried after the next shot.
        if (CanActionDisturbShootingTimes(ReloadingDuration))
            return 0;

        firedShoots++;
        if (firedShoots >= magCapacity)
        {
            firedShoots = 0;

            AddToActionsList(EnemyShootingActionType.RELOAD, ReloadingDuration);
            return ReloadingDuration;
        }

        return 0;
    }

    private float AddShootDelayAction()
    {
		// shootingTime is zeroed by RemoveShootingActions, so it is recomputed on the first delay
		// after a reset.
		if(shootingTime <= 0)
			shootingTime = 1/ShotsPerSecond; // we don't have 0 shots per second
		AddToActionsList( EnemyShootingActionType.WAIT_FOR_SHOOT, shootingTime );

		return shootingTime;
    }

	private float AddStartingShootDelayAction()
	{
		// Fixed 0.1 s pause that opens every planned chunk and triggers the aim animation.
		float shootDelayTime = 0.1f;
		AddToActionsList( EnemyShootingActionType.WAIT_FOR_AIM, shootDelayTime );

		return shootDelayTime;
	}

    private float AddSerieDelayAction()
    {
        AddToActionsList(EnemyShootingActionType.SERIE_DELAY, DelayBetweenSeries);

        return DelayBetweenSeries;
    }

    private void RemoveShootingActions()
    {
        // Returns every planning and playback field to its initial value, so the next
        // AddShootingActions starts a fresh first-hit window.
        currentShootingAction = null;
        shootingActions.RemoveRange(0, shootingActions.Count);
        firedShoots = 0;
        shootingTime = 0;
        currentShootingActionNumber = 0;
        currentShootingActionDuration = 0;
		_timeSinceHit = -1;
        totalTime = 0;
        totalTimeLapsed = 0;
        predictedHitTime = -1;
        started = false;

        _isReloading = false;
        _isThrowing = false;

		nextHitTime = -1;
        _beforeFirstHit = true;
    }

    private void RefreshText()
    {
        // Does nothing without a notifier. For a custom target the notification is switched off,
        // and while the target lives it is still passed the remaining time.
        if ( (bool) shootNotification )
        {

            if (enemy.alive)
            {
                if (hasCustomTarget)
                {
                    if (_oponent.Health < Mathf.Epsilon)
                    {
                        shootNotification.shootNotificationActive = false;
                    }
                    else
                    {
                        shootNotification.shootNotificationActive = false;
                        shootNotification.timeLeft(predictedHitTime);
                    }
                }
                else
                {
                    shootNotification.timeLeft(predictedHitTime);
                }
            }
            else shootNotification.enemyKilled();
        }

    }

    private void SetShootingAction(int actionNumber)
    {
        // Loads the entry's full duration and performs it at once; an out-of-range index only logs
        // and leaves the current action unchanged.
        if (actionNumber >= shootingActions.Count)
        {
            DDebug.LogError("Action number out of range!" + actionNumber + " / " + shootingActions.Count, LogTags.defaultTag);
            return;
        }

        currentShootingAction = shootingActions[actionNumber];
        currentShootingActionDuration = currentShootingAction.duration;

        ApplyCurrentAction();
    }

    private void TryToSetNextAction(bool startShooting = false)
    {
        // Steps forward only into a non-idle entry, and only when starting or when the current
        // entry is not idle, so playback stalls at idle boundaries until StartShooting. With
        // endless shooting at the end of the list, another 25 s chunk is planned and the step is
        // retried.
        if (currentShootingActionNumber + 1 < shootingActions.Count)
        {
            var nextAction = shootingActions[currentShootingActionNumber + 1];
            if (nextAction.type != EnemyShootingActionType.NOT_SHOOTING && (startShooting || (currentShootingAction != null && currentShootingAction.type != EnemyShootingActionType.NOT_SHOOTING)))
                SetShootingAction(++currentShootingActionNumber);
        }
        else if (endlessShooting && (currentShootingActionNumber + 3) > shootingActions.Count)
        {
            AddShootingActions(endlessShootingPeriods);
            TryToSetNextAction(startShooting);
        }
    }

    private void SetNextActionIdle()
    {
        // Jumps to the first idle entry ahead and applies it. Only PredictHit runs for
        // NOT_SHOOTING because ApplyCurrentAction has no case for it.
        if (shootingActions.Count <= 0 || shootingActions[currentShootingActionNumber].type == EnemyShootingActionType.NOT_SHOOTING)
            return;

        while (currentShootingActionNumber + 1 < shootingActions.Count)
        {
            var action = shootingActions[++currentShootingActionNumber];
            if (action.type == EnemyShootingActionType.NOT_SHOOTING)
            {
                currentShootingAction = shootingActions[currentShootingActionNumber];
                currentShootingActionDuration = currentShootingAction.duration;
                ApplyCurrentAction();
                return;
            }
        }

        // With no idle entry ahead, the playing action is retyped as NOT_SHOOTING. The last entry
        // becomes current with a duration of 1e8 s, so Update never advances it.
        currentShootingAction.type = EnemyShootingActionType.NOT_SHOOTING;
        currentShootingAction = shootingActions[currentShootingActionNumber];
        currentShootingActionDuration = 100000000f;
        ApplyCurrentAction();
    }

    private void ApplyCurrentAction()
    {
        // Shots have zero duration and WAIT_FOR_SHOOT does nothing, so the gunfire itself happens
        // when a SHOOT_* entry starts and the following delay sets the pacing.
        switch (currentShootingAction.type)
        {
            case EnemyShootingActionType.SHOOT_AND_HIT:
                EmitBullet(true);
                break;

            case EnemyShootingActionType.SHOOT_AND_MISS:
                EmitBullet(false);
                break;

            case EnemyShootingActionType.RELOAD:
                if (reloadingEnabled)
                    ReloadWeapon();
                break;

            case EnemyShootingActionType.TAUNT:
                if (enemyHitting != null && enemyHitting.HasTauntAnimation)
                    enemyHitting.PlayTauntAnimation(false);
                break;

            case EnemyShootingActionType.SERIE_DELAY:
                if (enemy.isStrafeing)
                {
                    PlayShootStrafe();
                }
                else
                {
                    anim.stateAction = " ";
                }
                break;

			case EnemyShootingActionType.WAIT_FOR_AIM:
				if ( enemy.isStrafeing )
				{
					PlayShootStrafe();
				}
				else
				{
					anim.stateAction = "shoot";
					if ( shootingMode == ShootingMode.constantly )
					{
						anim.SetCurrentAnim( 0.1f, false, true );
					}
					else
					{
						anim.SetCurrentAnim( 0.1f );
					}
				}

				break;

			case EnemyShootingActionType.WAIT_FOR_SHOOT:
			{
				break;
            }
        }

        // Runs after every applied action so the notifier's countdown is recomputed from the new
        // position.
        PredictHit();
    }

    public void PredictHit()
    {
        int num = currentShootingActionNumber;
        float time = 0;
        bool hit = false;

        // Endless timelines are topped up when fewer than five entries remain ahead.
        if (endlessShooting && (currentShootingActionNumber + 5) > shootingActions.Count)
        {
            AddShootingActions(endlessShootingPeriods);
        }

        // Sums full durations from the current entry through the first SHOOT_AND_HIT. Example:
        // WAIT 0.1, MISS 0, WAIT 0.1, HIT 0 gives 0.2 s. Without any hit the result is -1.
        while (num < shootingActions.Count)
        {
            var act = shootingActions[num];
            time += act.duration;
            if (act.type == EnemyShootingActionType.SHOOT_AND_HIT)
            {
                hit = true;
                break;
            }
            num++;
        }

        if (hit)
        {
            predictedHitTime = time;
        }
        else
            predictedHitTime = -1;

        RefreshText();
    }

    public void MissNearbyHitAction()
    {
        // Unity reports a destroyed component as equal to null, and the static event can still
        // reach it here.
        if (this == null)
            return;

        int num = currentShootingActionNumber;
        // The scan stops once accumulated duration passes 4 starting from -1, i.e. after 5 s of
        // entries. Only the first hit found in that span becomes a miss.
        float time = -1;
        while (num < shootingActions.Count)
        {
            var act = shootingActions[num];
            if (act.type == EnemyShootingActionType.SHOOT_AND_HIT)
            {
                act.type = EnemyShootingActionType.SHOOT_AND_MISS;
                break;
            }

            time += act.duration;

            num++;

            if (time > 4.0f)
            {
                num = shootingActions.Count;
            }
        }

        // Starts the ContinueHitMin grace period in which EmitBullet forces misses.
        damageTakenTimer = Time.time;
        PredictHit();
        RefreshText();
    }


    public void Update()
    {
        if (enemy.IsPaused)
            return;

        if (!enemy.alive)
        {
            predictedHitTime = -1;
            RefreshText();
            return;
        }

        // The first frame with a plan loads entry 0 and returns without counting time.
        if (currentShootingAction == null && shootingActions.Count > 0)
        {
            currentShootingActionNumber = 0;
            SetShootingAction(currentShootingActionNumber);
            return;
        }

        // Leftover negative time is not carried into the next entry, so each action lasts at least
        // its duration rounded up to whole frames.
        if (currentShootingActionDuration <= 0)
        {

            TryToSetNextAction();
        }

        currentShootingActionDuration -= Time.deltaTime;
        totalTimeLapsed += Time.deltaTime;
        predictedHitTime -= Time.deltaTime;

        RefreshText();
    }

    void EmitBullet(bool shouldHit)
    {
        // AlwaysHitTheTarget wins. Otherwise, shots within ContinueHitMin seconds of
        // damageTakenTimer miss. Example: with ContinueHitMin 3 and Awake at t=10, shots before
        // t=13 miss.
        if (AlwaysHitTheTarget)
        {
            shouldHit = true;
        }
		else if ( Time.time - damageTakenTimer < ContinueHitMin )
        {
            shouldHit = false;
        }

        if (bullet != null)
        {
			// A shot arriving while a throw is still in progress is dropped, even a planned hit.
			if ( _isThrowing )
				return;

			if ( muzzleFlash )
			{
				muzzleFlash.StartSingleShoot();
			}
			
			Vector3 aimPosition = _oponentHead.position + _oponentHeadOffset;
			// Sniper shots aim 0.3 units below the target and get no spread.
			if ( anim.stateKind == "sniper" )
			{
				aimPosition -= Vector3.up * 0.3f;
			}
			else
			{
				aimPosition += new Vector3( UnityEngine.Random.Range(-spread,spread), UnityEngine.Random.Range(-spread,spread), UnityEngine.Random.Range(-spread,spread) );
			}
			// Pooled bullets tween to 3 units beyond the aim point. Flight time is distance
			// divided by the bulletVelocity field, e.g. 20 units at 40 gives 0.5 s before the
			// damage call.
			Vector3 lengthVector = aimPosition - bulletSpawnPoint.transform.position;
			Vector3 lengthVectorOut = lengthVector;
			lengthVectorOut.Normalize();
			lengthVectorOut.Scale(Vector3.one * 3f);
			float time = lengthVector.magnitude / bulletVelocity;
			float dmg = shouldHit ? Damage : 0;

			Enemy enemy = gameObject.GetComponent<Enemy>();

			if ( grenadeThrower || bazookaThrower )
			{
				anim.stateAction = "throwItem";
				anim.SetCurrentLength( throwTime );
				anim.SetCurrentAnim( 0.3f );
				_isThrowing = true;


				// Both delayed callbacks are stored on the enemy. The first stops the animation
				// and removes itself; the second spawns the missile, which then removes it.
				var actions = new List<UnityHelpers.Action>(2);

				// sound & animation stop
				actions.Add(Delayed.Call( throwTime - 0.2f, () =>
				{
					enemy.GrenadeThrowSound();
					anim.stateAction = " ";
					_isThrowing = false;
					enemy.RemoveAction(actions[0]);
				}, gameObject ));

				// missle thrown
				actions.Add(Delayed.Call( grenadeThrowDelay, () =>
				{
					// A second spawn point fires two missiles, each after its own random 0–0.3 s
					// delay.
					if(bulletSpawnPointAlt == null)
						InstantiateGrenadeOrRpgMissle(time, lengthVector, actions, bulletSpawnPoint);
					else
					{
						Delayed.Call(UnityEngine.Random.value * 0.3f, () =>
						{
							InstantiateGrenadeOrRpgMissle(time, lengthVector, actions, bulletSpawnPoint);
						}, gameObject);
						Delayed.Call(UnityEngine.Random.value * 0.3f, () =>
						{
							InstantiateGrenadeOrRpgMissle(time, lengthVector, actions, bulletSpawnPointAlt);
						}, gameObject);
					}
				}, gameObject ));

				enemy.StoreAction(actions[0]);
				enemy.StoreAction(actions[1]);

				if(kamikaze)
				{
					// After 0.25 s the kamikaze disables its components and moves far outside the
					// level; the object is destroyed 2 s after the throw.
					Delayed.Call( 0.25f, () =>
					{
						GetComponent<Enemy>().enabled = false;
						GetComponent<SimpleHitController>().enabled = false;

						GetComponent<AnimationStateController>().enabled = false;
						GetComponent<Animation>().enabled = false;
						enabled = false;

						transform.position = new Vector3(-1000000, 1000000, -1000000);
					}, gameObject);

					Delayed.Call( 2, () => {
						Destroy(gameObject);
					}, gameObject);
				}

			}
			else
			{

				// Single-shot sounds play per bullet here, unlike the looping sound started in
				// StartShooting.
				if ( this != null && gameObject != null && audioSource != null && weaponSounds != null && weaponSounds.shootSounds.Length > 0 && weaponSounds.shootSoundIsSingle )
				{
					AudioClip shootClip = weaponSounds.shootSounds[UnityEngine.Random.Range( 0, weaponSounds.shootSounds.Length )];
					if ( shootClip != null )
					{
						audioSource.PlayOneShot( shootClip );
					}
				}


				if ( enemy.isStrafeing )
				{
					PlayShootStrafe();
				}
				else
				{
					anim.stateAction = "shoot";
					if ( shootingMode == ShootingMode.constantly )
					{
						anim.SetCurrentAnim( 0.1f, false, true );
					}
					else
					{
						anim.SetCurrentAnim( 0.1f );
					}
				}

				// Carries the shot's outcome to MakeHitAndRemove after the flight time.
				System.Collections.Hashtable param = new System.Collections.Hashtable();
				param.Add( "shouldHit", shouldHit );
				param.Add( "damage", dmg );

				if ( _continousRay )
				{
					bullet.transform.position = bulletSpawnPoint.transform.position;
					bullet.transform.LookAt( aimPosition );
					ParticleSystem bulletPS = bullet.GetComponent<ParticleSystem>();
					// For the ray, the damage delay is the particle system's duration rather than
					// the travel time.
					time = bulletPS.duration;
					bulletPS.Play();
					param.Add( "bullet", bullet );
				}
				else if ( bulletsPerShoot == 1 )
				{
					Transform _b;
					_b = BulletsPool.instance.GetEnemyBullet();
					_b.position = bulletSpawnPoint.transform.position;
					_b.LookAt( aimPosition );
					LeanTween.move( _b.gameObject, aimPosition + lengthVectorOut, time );

					param.Add("bullet",_b);
				}
				else if(bulletsPerShoot > 1)
				{
					Transform[] _bullets = new Transform[bulletsPerShoot];
					for(int i = 0; i < bulletsPerShoot; ++i)
					{
						_bullets[i] = BulletsPool.instance.GetEnemyBullet();
						_bullets[i].position = bulletSpawnPoint.transform.position;

						_bullets[i].LookAt(aimPosition);

						LeanTween.move(_bullets[i].gameObject,  aimPosition + lengthVectorOut, time);
						// The first bullet uses the aim point computed above. Each later bullet
						// gets fresh spread but no sniper offset, and all reuse the first bullet's
						// flight time and overshoot vector.
						aimPosition = _oponentHead.position + _oponentHeadOffset + (new Vector3( UnityEngine.Random.Range(-spread,spread), UnityEngine.Random.Range(-spread,spread), UnityEngine.Random.Range(-spread,spread) ));;

					}
					param.Add("bullet",_bullets);
				}
				param.Add( "sourcePosition", gameObject.transform.position );

				// Damage resolves once per shot after the flight time, regardless of how many
				// bullets were spawned.
				Delayed.Call( time, () =>
				{
					MakeHitAndRemove( param );
				}, gameObject );

			}
		}
	}

/// <summary>
/// Spawns one grenade or rocket at the given spawn point, moves it along a straight or arced
/// sequence over time, and applies damage at the end unless it has exploded by then.
/// </summary>
private void InstantiateGrenadeOrRpgMissle(float time, Vector3 lengthVector, List<UnityHelpers.Action> actions, GameObject bulletSpawnPoint)
{
	GameObject bulletInstance;
	bulletInstance = GameObject.Instantiate( bullet );
	GameObject.Destroy( bulletInstance, bulletDestroyTime );

	bulletInstance.transform.position = bulletSpawnPoint.transform.position;
	bulletInstance.transform.parent = dynamicNode;
	bulletInstance.transform.LookAt( _oponentHead.position + _oponentHeadOffset );
                    
	GrenadeExplosion grenade = bulletInstance.GetComponent<GrenadeExplosion>();
	grenade.wave = enemy.wave();
	grenade.duration = time;
	grenade.StartCounting();

	if ( bazookaThrower )
	{
		enemy.BazookaLaunchSound();
		// Rockets also get the aim transform and offset as their target.
		grenade.target = _oponentHead;
		grenade.targetOffset = _oponentHeadOffset;
	}

	Sequence s = new Sequence();

	if ( grenadeAngle > -1 && grenadeAngle < 1 )
	{
		// A custom target is approached with an upward offset; the player's head with none.
		MoveTowards a = new MoveTowards( _oponentHead, time, hasCustomTarget ? Vector3.up : Vector3.zero );
		s.AddAction( a );
	}
	else
	{
		float speedAdd = 1.5f;
		float vectorMagnitude = lengthVector.magnitude;
		float y = lengthVector.y;
		// Shortens the horizontal part while restoring y. Example: magnitude 10 scales x and z by
		// (10 - 1.5) / 10 = 0.85.
		lengthVector *= (vectorMagnitude - speedAdd) / vectorMagnitude;
		lengthVector.y = y;

		Vector3 halfDistance = lengthVector * 0.5f;
		// The arc peaks at half the path length times tan(angle). Example: 20° with a
		// half-distance of 5 rises about 1.82 units.
		Vector3 upDownAdd = new Vector3( 0, halfDistance.magnitude * Mathf.Tan( grenadeAngle / 180 * Mathf.PI ), 0 );
		Vector3 v1 = halfDistance + upDownAdd;
		Vector3 v2 = halfDistance - upDownAdd;

		// The two legs sum to the shortened path. Rising eases out with sin(tπ/2); falling eases
		// in with 1 + sin((t+3)π/2), which equals 1 − cos(tπ/2).
		MoveBy up = new MoveBy( v1, time * 0.5f, null, (timeRate) => { return Mathf.Sin( timeRate * 0.5f * Mathf.PI ); } );
		MoveBy down = new MoveBy( v2, time * 0.5f, null, (timeRate) => { return 1 + Mathf.Sin( (timeRate + 3) * 0.5f * Mathf.PI ); } );

		s.AddAction( up );
		s.AddAction( down );
	}

	Vector3 o_position = gameObject.transform.position;
	EnemyShooting _this = this;
	Call call = new Call( () =>
	{
		bool sourceDied = false;
		// Damage lands only if the grenade has not exploded by the end of its path; the player
		// branch assumes the opponent is a PlayerHealth with Fx_GrenadeHit.
		if ( !grenade.exploded )
		{
			if ( !hasCustomTarget )
			{
				( _oponent as PlayerHealth ).gameObject.GetComponent<Fx_GrenadeHit>().GrenadeHit();
				_oponent.TakeDamage(Damage, this.transform.position);
			    Handheld.Vibrate();
			}
			else
			{
				grenade.StartExplosion();
				_oponent.TakeDamage(Damage, this.transform.position);
			}
		}
		else
		{
			sourceDied = true;
		}
		LeanTween.cancel( bulletInstance );
		bulletInstance.GetComponent<GrenadeExplosion>().Remove( !sourceDied );
		// The impact sound is picked from shootSounds, and only when the missile arrived without
		// exploding.
		if ( !sourceDied && _this != null && _this.gameObject != null && audioSource != null && _this.weaponSounds != null && _this.weaponSounds.shootSounds != null && _this.weaponSounds.shootSounds.Length > 0 )
		{
			AudioClip echoClip = weaponSounds.shootSounds[UnityEngine.Random.Range( 0, weaponSounds.shootSounds.Length )];
			if ( echoClip != null && echoClip != null )
			{
				audioSource.PlayOneShot( echoClip );
			}
		}

	} );
	s.AddAction( call );
	s.Start( bulletInstance );

	// Registers the flight sequence with the grenade component.
	grenade.scheduledExplode.Add(s);

	if ( grenade.rotate )
	{
		Sequence rotation = new Sequence();

		RotateBy r = new RotateBy( UnityEngine.Random.rotation.eulerAngles * 5, time );
		r.target = bulletInstance;
		rotation.AddAction( r );

		rotation.Start( bulletInstance );
	}
	else
	{
		bulletInstance.transform.LookAt( _oponentHead.position + _oponentHeadOffset );
	}

	// Removes the stored missile callback from the enemy now that it has run.
	enemy.RemoveAction(actions[1]);
}

private void PlayShootStrafe()
{
	Enemy e = gameObject.GetComponent<Enemy>();
	anim.Play( e.shootingStrafe );
}

    void MakeHitAndRemove( System.Collections.Hashtable hash )
    {
        bool hit = ( bool ) hash["shouldHit"];

        // Damage is applied only to a planned hit against an existing opponent; only shouldHit and
        // damage are read from the table here.
        if ( hit && _oponent != null )
        {
                hit = _oponent.TakeDamage( ( float ) hash["damage"], transform.position );
        }

        // Random.Range(0, 5) returns 0 to 4, so a ricochet sound plays on about one shot in five.
        int ricochetChance = 5;

        if ( UnityEngine.Random.Range( 0, ricochetChance ) == 0 && this != null && gameObject != null && audioSource != null && weaponSounds != null && weaponSounds.ricochetSound != null && weaponSounds.ricochetSound.Length > 0 )
        {
            AudioClip chitClip = weaponSounds.ricochetSound[UnityEngine.Random.Range( 0, weaponSounds.ricochetSound.Length )];
            if ( chitClip != null )
            {
                audioSource.PlayOneShot( chitClip );
            }
        }
    }

    private void ReloadWeapon()
    {
        // While the flag is set, StopShooting leaves the reload animation running.
        _isReloading = true;

        anim.stateAction = "reload";

        anim.SetCurrentLength(ReloadingDuration);

        // ReloadingDuration is read again here, so a balance change between planning and playback
        // changes the real reload length.
        Delayed.Call( ReloadingDuration, StopReloading, gameObject );
    }

    private void StopReloading()
    {
        _isReloading = false;

        anim.stateAction = " ";
    }
}
