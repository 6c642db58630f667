/*
 * Runs the player's weapons as a frame-driven state machine: a [Flags] State bit set records what
 * is in progress, and requests such as ShootStart, Reload, SetZoomMode, SwitchTo, ThrowGrenade,
 * UseAdrenaline and UseKnife either start an action, queue it in _actionsQueue when a busy state
 * blocks it, or refuse it. Update advances the running phase's timer and, once no timed phase is
 * in progress, runs the oldest queued action. Weapon models come from children of playerBody or
 * from asset bundle coroutines started by SetEquippedWeapons. Only their arrival runs Initialize
 * and sets _initialized, which most public methods check first. Shots cast one ray per pellet
 * through IProjectileEmitter, with damage from CurrentDamage.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using UnityEngine;
using UnityHelpers;
using AssetBundles;

public class PlayerWeapon: MonoBehaviour
{
    /// <summary>
    /// Event names used on the event bus. The literal strings dispatched and registered further
    /// down equal these values, so a renamed event has to change in both places.
    /// </summary>
    public struct Events
    {
        public const string PLAYER_WEAPON_INITIALIZED = "PlayerWeapon.PlayerWeaponInitialized";
        public const string WEAPON_SWITCH = "PlayerWeapon.WeaponSwitch";
        public const string TARGETTING_ENEMY = "PlayerWeapon.TargettingEnemy";
        public const string SHOT_MISSED = "PlayerWeapon.ShotMissed";
        public const string EXPLODING_OBJECT_HIT = "PlayerWeapon.ExplodingObjectHit";
        
        public const string ENABLE_SHOOTING = "PlayerWeapon.EnableShooting";
        public const string DISABLE_SHOOTING = "PlayerWeapon.DisableShooting";
        public const string DEADLY_WEAPONS_ENABLED = "PlayerWeapon.DeadlyWeaponsEnabled";
        public const string MAKE_WEAPONS_AND_HANDS_VISIBLE = "PlayerWeapon.MakeWeaponsAndHandVisible";
        public const string MAKE_WEAPONS_AND_HANDS_INVISIBLE = "PlayerWeapon.MakeWeaponsAndHandInvisible";

        public const string SHOT_FIRED = "PlayerWeapon.ShotFired";

    }
    /// <summary>
    /// Clip count written while a mega clip is active. Shoot still decrements it, and
    /// UpdateMegaClip or a weapon switch puts the saved real count back.
    /// </summary>
    const int INFINITY_BULLETS = 666777;
    const float AIM_ANIM_TIME = 0.1f;
    const float WEAPON_HIDE_TIME = 0.1f;
    const float WEAPON_SHOW_TIME = 0.1f;
    const int CURR_WEAPON_INDEX = 0;
    const float INJECTION_ANIM_TIME = 1f;
    const float SLASHING_ANIM_TIME = 0.5f;
    /// <summary>
    /// The knife collider is active from 0.05 s to 0.25 s after the slash animation starts, and the
    /// weapon comes back up after 0.5 s.
    /// </summary>
    const float SLASHING_STAB_START = 0.05f;
    const float SLASHING_STAB_STOP = 0.25f;
    const float THROW_ANIM_TIME = 0.5f;
    /// <summary>
    /// Seconds into the throw animation at which the grenade is unparented and thrown; the weapon
    /// starts coming back up at THROW_ANIM_TIME.
    /// </summary>
    const float THROW_DETACH_DELAY = 0.21f;

    /// <summary>
    /// Bit set of State flags, several of which can be set at once, for example Switching together
    /// with HidingWeapon. Update and the IsState, IsAnyState, SetState and ClearState helpers read
    /// and write it.
    /// </summary>
    private State _state;
    
    [SerializeField]
    private CameraZoomController cameraZoomController;
    
    [SerializeField]
    private GameObject playerBody;

    [SerializeField]
    private Camera playerCamera;
    
    [SerializeField]
    private GameObject aimSign;
    
    [SerializeField]
    private PlayerSoundSet playerSoundSet;
    
    [SerializeField]
    private GameObject grenadePrefab;
    
    [SerializeField]
    private GameObject grenadeBone;
    
    [SerializeField]
    private GameObject adrenalineRenderer;
    
    [SerializeField]
    private GameObject knifeRenderer;
    
    [SerializeField]
    private GameObject knifeCollider;
    
    /// <summary>
    /// Loaded along with the equipped weapons; Awake picks the grenade and knife items out of this
    /// array by name.
    /// </summary>
    [SerializeField]
    [Tooltip("Gears permamently added to Majors rig")]
    private GearItem[] bakedInGears;

    /// <summary>
    /// Exposed only through HeadshotDamageMultiplier and LimbDamageMultiplier; nothing in this
    /// class applies these multipliers.
    /// </summary>
    [SerializeField]
    private float headshotDamageMultiplier = 2f;

    [SerializeField]
    private float limbDamageMultiplier = 0.5f;

    /// <summary>
    /// Phase timers. Each is reset to zero when its action starts and advanced by Time.deltaTime
    /// only in its own branch of Update. Time spent in another phase, such as hiding the weapon
    /// before a throw, is therefore not counted.
    /// </summary>
    private float _timeSinceReloadStart;
    private float _timeSinceZoomingStart;
    private float _timeSinceThrowingStart;
    private float _timeSinceUsingSyrineStart;
    private float _timeSinceUsingKnifeStart;
    private float _timeSinceWeaponHideStart;
    private float _timeSinceWeaponShowStart;
    /// <summary>
    /// Shot cooldown. Update counts it down while it is positive, and the Shooting branch fires
    /// only once it reaches zero or below.
    /// </summary>
    private float _timeLeftToNextShot;

    /// <summary>
    /// Seconds each boost has run, compared with the boost's Duration in UpdateMegaClip and
    /// UpdateAwesomeAmmo.
    /// </summary>
    private float _megaClipElapsed;
    private float _awesomeAmmoElapsed;
    
    private AnimationStateController _animationController;
    private Fx_MuzzleFlash _muzzleFlash;
    private CameraRecoil _cameraRecoil;
    private AimingUpgradeSet _aimSignComponent;
    private ScoreManager _scoreManager;
    private AudioSource _audioSource;
    private PlayerManager _playerManager;
    private Transform _playerCameraTransform;
    private IProjectileEmitter _projectileEmitter;
    /// <summary>
    /// Pending delayed calls, kept so that CancelStopShootingAnimation and CancelReloadSound can
    /// abort them before they fire.
    /// </summary>
    private Sequence _shotFinishDelayedCall;
    private Sequence _reloadSoundDelayedCall;
    
    private AwesomeAmmoItem _awesomeAmmoItem;
    private MegaClipItem _megaClipItem;
    private WeaponItem _currWeaponSettings;
    /// <summary>
    /// Real clip count of the current weapon, saved when a mega clip starts or when a switch
    /// carries the mega clip onto a new weapon.
    /// </summary>
    private int _previousBulletsLeft;
    
    private bool _targetingEnemy;
    private bool _zoomMode;
    /// <summary>
    /// True when the current weapon has a special controller. Such weapons get start, stop, shoot,
    /// reload, hide and show callbacks, and they can hold a shot back.
    /// </summary>
    private bool _isCurrentWeaponSpecial;

    private BulletTimeItem _bulletTimeItem;

    private GearItem _grenadeItem;
    private GearItem _knifeItem;

    private GameObject _majorHands;

    /// <summary>
    /// True while a looping shoot clip plays, so a held trigger starts the loop once instead of
    /// restarting it on every shot.
    /// </summary>
    private bool _isLoopedShootSound;
    

    private bool _initialized;
    
    /// <summary>
    /// Set once by SetEquippedWeapons; a second call is logged and ignored.
    /// </summary>
    private bool _areWeaponsLoaded;
    private float _currWeaponCooldown;
    /// <summary>
    /// Copied from the weapon in SetCurrWeaponIndex; it scales pellet spread in Shoot.
    /// </summary>
    private float _currWeaponAccuracy;
    private int _enemyLayerMask;
    private bool _zoomingEnabled = true;
    private bool _isManualReload;
    
    private bool _shootingEnabled = true;
    
    private bool _reloadingEnabled = true;
    
    private bool _switchingEnabled = true;

    private bool _deadlyWeaponsEnabled = true;

    /// <summary>
    /// Whether the whole weapon rig is hidden. It starts true, so the weapon model and hands stay
    /// off until MakeWeaponsAndHandVisible runs.
    /// </summary>
    private bool _isMajorHidden = true;

    /// <summary>
    /// Equipped-weapon index targeted by the pending or running switch; it stays -1 until the first
    /// SwitchTo with a valid index.
    /// </summary>
    private int _switchingToIndex = -1;

    
    private Weaponry _weaponry;
    /// <summary>
    /// Equipped weapon indices in most-recently-used order. SetCurrWeaponIndex moves the current
    /// weapon to the front, so index 1 holds the previous weapon.
    /// </summary>
    private List<int> _equippedWeapons;
    /// <summary>
    /// Deferred requests. EnqueueAction inserts at the front and ExecuteEncueuedAction takes from
    /// the back, so actions run oldest first, and each State appears at most once.
    /// </summary>
    private List<State> _actionsQueue;
    
    public bool Initialized
    {
        get
        {
            return _initialized;
        }
    }
    
    public int CurrentWeaponBulletsLeft
    {
        get
        {
            return _weaponry.CurrWeaponState.clipBulletsLeft;
        }
    }

    public int CurrentWeaponClipCapacity
    {
        get
        {
            return _weaponry.CurrWeaponItem.ClipCapacity;
        }
    }
    
    /// <summary>
    /// A value of -1 marks the cache as stale; CurrentDamage recomputes whenever this value is not
    /// positive.
    /// </summary>
    private float cachedDamage = -1;

    /// <summary>
    /// Per-pellet damage, based on the current weapon's power compared with the mission's
    /// recommended power.
    /// </summary>
    public float CurrentDamage
    {
        get
        {
            if (!_initialized)
            {
                return 0;
            }

            // The value is cached until Switch, SwitchTo or the awesome ammo boost (its start and
            // end) reset it to -1.
            if (cachedDamage > 0)
            {
                return cachedDamage;
            }

            // Below the recommended power, each missing point scales damage by 0.7, with the gap
            // capped at 5 and a gap of 1 treated as 2. Recommended 10 and power 7 give a gap of 3,
            // so damage is 10 × 0.343 × DamageMultiplayer = 3.43 × DamageMultiplayer. Power 9
            // gives 10 × 0.49 = 4.9 × DamageMultiplayer.
            if (_weaponry.CurrWeaponItem.WeaponPower < ChallengeBalance.instance.currentMission.RecommendedWeaponPower)
            {
                var diff = ChallengeBalance.instance.currentMission.RecommendedWeaponPower - _weaponry.CurrWeaponItem.WeaponPower;

                if (diff > 5)
                    diff = 5;
                
                if (diff == 1)
                    diff = 2;

                var val = ChallengeBalance.instance.currentMission.RecommendedWeaponPower * Mathf.Pow(.7f, diff) * DamageMultiplayer;

                return cachedDamage = val;
            }
            else if (_weaponry.CurrWeaponItem.WeaponPower == ChallengeBalance.instance.currentMission.RecommendedWeaponPower)
            {
                return cachedDamage = ChallengeBalance.instance.currentMission.RecommendedWeaponPower * DamageMultiplayer;
            }

            // Above the recommended power, the result is twice the recommended power, and
            // DamageMultiplayer is not applied.
            return cachedDamage = ChallengeBalance.instance.currentMission.RecommendedWeaponPower * 2;
        }
    }

    /// <summary>
    /// The current weapon's damage value, multiplied by the awesome ammo boost's multiplier while
    /// that boost runs.
    /// </summary>
    public float DamageMultiplayer
    {
        get
        {
            if (!_initialized)
            {
                return 0;
            }
            var result = _weaponry.CurrWeaponItem.damage;

            if (_awesomeAmmoItem != null)
            {
                result *= _awesomeAmmoItem.multiplier;
            }

            return result;
        }
    }

    public float HeadshotDamageMultiplier
    {
        get
        {
            return headshotDamageMultiplier;
        }
    }

    public float LimbDamageMultiplier
    {
        get
        {
            return limbDamageMultiplier;
        }
    }
    
    public bool ContinousShooting
    {
        get
        {
            return IsState(State.Shooting);
        }
    }

    public bool IsInZoomMode
    {
        get
        {
            return _zoomMode;
        }
    }
    
    public bool IsZooming
    {
        get
        {
            return IsState(State.Zooming); 
        }
    }

    public bool IsReloading
    {
        get
        {
            return IsState(State.Reloading);
        }
    }

    public WeaponItem CurrentWeapon
    {
        get
        {
            return _weaponry.CurrWeaponItem;
        }
    }

    /// <summary>
    /// Largest WeaponPower among the weapons that Weaponry lists as equipped.
    /// </summary>
    public int BetterWeaponTotalPower
    {
        get
        {
            return _weaponry.AllEquippedWeaponItems.Max((weapon) => weapon.WeaponPower);
        }
    }

    public WeaponSoundsSet CurrentWeaponSounds
    {
        get
        {
            return _weaponry.CurrWeaponSounds;
        }
    }

    /// <summary>
    /// Weapon items in _equippedWeapons order, current weapon first. Indices that Weaponry cannot
    /// resolve are skipped, and the list is empty before loading finishes.
    /// </summary>
    public List<WeaponItem> EquippedWeaponsInOrder
    {
        get
        {
            var result = new List<WeaponItem>();

            if (_weaponry != null && _equippedWeapons != null)
            {
                WeaponItem tmpWeaponItem;
                var n = _equippedWeapons.Count;

                for (int i = 0; i < n; i++)
                {
                    tmpWeaponItem = _weaponry.GetWeaponItem(_equippedWeapons[i]);

                    if (tmpWeaponItem != null)
                    {
                        result.Add(tmpWeaponItem);
                    }
                }
            }

            return result;
        }
    }

    public Vector3 ZoomedOutBulletSourcePosition
    {
        get
        {
            return _weaponry.CurrWeaponBulletSource.transform.position;
        }
    }

    /// <summary>
    /// Hit points and bullet objects of the latest shot, rebuilt by every Shoot. When a living
    /// enemy is hit, its entry is swapped to index 0.
    /// </summary>
    BetterList<Vector3> _lastBulletsHitPosition = new BetterList<Vector3>();
    
    public BetterList<Vector3> LastBulletHitPosition
    {
        get
        {
            return _lastBulletsHitPosition;
        }
    }

    BetterList<GameObject> _lastBullets = new BetterList<GameObject>();

    public BetterList<GameObject> LastBullets
    {
        get
        {
            return _lastBullets;
        }
    }

    /// <summary>
    /// Turns the current weapon's non-zoom muzzle effect object on or off.
    /// </summary>
    public bool EnableMuzzle
    {
        set
        {
            _weaponry.CurrWeaponMuzzleFX.SetActive(value);
        }
    }

    public bool ShootingEnabled
    {
        get
        {
            return _shootingEnabled;
        }
        set
        {
            _shootingEnabled = value;
        }
    }
    
    public bool RelaodingEanabled
    {
        get
        {
            return _reloadingEnabled;   
        }
        set
        {
            _reloadingEnabled = value;
        }
    }
    
    public bool SwitchingEnabled
    {
        get
        {
            return _switchingEnabled;   
        }
        set
        {
            _switchingEnabled = value;
        }
    }
    
    public bool ZoomingEnabled
    {
        get
        {
            return _zoomingEnabled;   
        }
        set
        {
            _zoomingEnabled = value;
        }
    }

    /// <summary>
    /// A mega clip allows shooting whatever the stored clip count is.
    /// </summary>
    public bool CanShoot
    {
        get
        {
            return _shootingEnabled && (_weaponry.CurrWeaponState.clipBulletsLeft > 0 || _megaClipItem != null);
        }
    }

    /// <summary>
    /// Caches components and publishes the camera, blood decals and this instance through
    /// EnemyHitHelpers' static fields. Hands, syringe and knife models start hidden.
    /// </summary>
    public void Awake()
    {
        CheckInspectorReferences();
        
        _audioSource = gameObject.SafeComponent<AudioSource>();
        _aimSignComponent = aimSign.GetComponent<AimingUpgradeSet>();
        _muzzleFlash = gameObject.GetComponent<Fx_MuzzleFlash>();
        _cameraRecoil = GetComponent<CameraRecoil>();
        _cameraRecoil.enabled = true;
        _scoreManager = ScoreManager.Instance;
        _animationController = playerBody.GetComponent<AnimationStateController>();
        _playerManager = MonoSingleton<PlayerManager>.instance;
        _playerCameraTransform = playerCamera.transform;
        _projectileEmitter = GetComponent<IProjectileEmitter>();

        CheckCachedComponents();
        
        _actionsQueue = new List<State>();
        _enemyLayerMask = LayerMask.GetMask("Enemies");
        EnemyHitHelpers.playerCamera = playerCamera;
        EnemyHitHelpers.bloodDecals = gameObject.GetComponent<BloodDecals>();
        EnemyHitHelpers.playerWeapon = this;
        // Uses a case-insensitive substring match on gearName; when several gears match, the last
        // one wins.
        foreach (var it in bakedInGears)
        {
            if (it.gearName.ToLower().Contains("grenade"))
            {
                _grenadeItem = it;
            }
            if (it.gearName.ToLower().Contains("knife"))
            {
                _knifeItem = it;
            }
        }

        RegisterEvents();
        MakeHandsInvisible();
        adrenalineRenderer.SetActive(false);
        knifeRenderer.SetActive(false);
        knifeCollider.SetActive(false);
    }

    /// <summary>
    /// Bullets fired through the emitter carry the local social user's name as their owner ID.
    /// </summary>
    void Start()
    {
        _projectileEmitter.SetSounds(this.playerSoundSet);
        _projectileEmitter.SetOwnerID(Social.localUser.userName);
    }

    /// <summary>
    /// Unregisters the event listeners, aborts pending delayed calls, stops a looping shoot sound
    /// and releases Weaponry.
    /// </summary>
    void OnDestroy()
    {
        UnregisterEvents();
        CancelStopShootingAnimation();
        StopShootingSound();
        CancelReloadSound();
        if (_weaponry != null)
        {
            _weaponry.Destroy();
        }
        _initialized = false;
    }

    public void RemoveGearObjectsData()
    {
        _gearObjectsData.Clear();
    }

    /// <summary>
    /// Called once the gear objects exist. It selects the weapon Weaponry was built with, picks its
    /// muzzle effect and starts the idle animation. SetIdle refuses only if a state other than
    /// Walking or Idle is set.
    /// </summary>
    private void Initialize()
    {
        SetCurrWeaponIndex(_weaponry.CurrWeaponIndex);
        UpdateMuzzleFlash();
        SetIdle(0.3f, -1, false);
        _initialized = true;
    }
    
    /// <summary>
    /// Nothing advances while the game is paused or before initialization, so phase timers and
    /// boosts freeze as well.
    /// </summary>
    void Update()
    {
        if (_playerManager.paused || !_initialized)
        {
            return;
        }
        if (_awesomeAmmoItem != null)
        {
            UpdateAwesomeAmmo();
        }
        if (_megaClipItem != null)
        {
            UpdateMegaClip();
        }
        if (_timeLeftToNextShot > 0)
        {
            _timeLeftToNextShot -= Time.deltaTime;
        }
        
        // Enemy aiming check: a 200-unit ray from the camera on the Enemies layer. TargetedEnemy
        // is replaced only when the hit collider carries an EnemyPointer, and the TargettingEnemy
        // event fires only when the result changes.
        hitRay = new Ray(_playerCameraTransform.position, _playerCameraTransform.forward);
            isTargettingEnemy = _targetingEnemy;

            if (Physics.Raycast(hitRay, out hitInfo, 200, _enemyLayerMask))
            {
                collider = hitInfo.collider.gameObject;

                enemyPointer = null;

                enemyPointer = collider.GetComponent<EnemyPointer>();

                if (enemyPointer != null)
                {
                    _aimSignComponent.TargetedEnemy = enemyPointer.enemyPointer;
                }

                isTargettingEnemy = true;
            }
            else
            {
                _aimSignComponent.TargetedEnemy = null;
                isTargettingEnemy = false;
            }
        if (isTargettingEnemy != _targetingEnemy)
        {
            _targetingEnemy = isTargettingEnemy;

            Evt<bool>.Dispatch("PlayerWeapon.TargettingEnemy", _targetingEnemy);
        }
        
        // Exactly one branch runs per frame, in this priority: zoom animation, hide, show, throw,
        // injection, slash, reload, shooting, then the queue. Queued actions therefore wait until
        // every timed phase has ended. The queue also runs while Shooting waits out its shot
        // delay.
        if ((_state & State.Zooming) == State.Zooming)
        {
            _timeSinceZoomingStart += Time.deltaTime;
            if (_timeSinceZoomingStart > AIM_ANIM_TIME)
            {
                FinishZooming();
            }
        }
        else if ((_state & State.HidingWeapon) == State.HidingWeapon)
        {
            // When hiding finishes, the action flag still set beside it picks the next step.
            // Switching, Throwing, Injecting and Slashing each start their middle phase; with no
            // action flag the weapon simply stays down.
            _timeSinceWeaponHideStart += Time.deltaTime;
            if (_timeSinceWeaponHideStart >= WEAPON_HIDE_TIME)
            {
                ClearState(State.HidingWeapon);
                if ((_state & State.Switching) == State.Switching)
                {
                    StartSwitchSecondPhase();
                }
                else if ((_state & State.Throwing) == State.Throwing)
                {
                    StartThrowAnim();
                }
                else if ((_state & State.Injecting) == State.Injecting)
                {
                    StartInjectionAnim();
                }
                else if ((_state & State.Slashing) == State.Slashing)
                {
                    StartSlashingAnim();
                }
                else
                {
                    FinishMoveWeaponDown();
                }
            }
        }
        else if ((_state & State.ShowingWeapon) == State.ShowingWeapon)
        {
            // When showing finishes, the action flag beside it picks which action completes; with
            // none, the weapon returns to idle.
            _timeSinceWeaponShowStart += Time.deltaTime;
            
            if (_timeSinceWeaponShowStart >= WEAPON_SHOW_TIME)
            {
                ClearState(State.ShowingWeapon);
                
                if ((_state & State.Switching) == State.Switching)
                {
                    FinishSwitch();
                }
                else if ((_state & State.Throwing) == State.Throwing)
                {
                    FinishThrowing();
                }
                else if ((_state & State.Injecting) == State.Injecting)
                {
                    FinishInjection();
                }
                else if ((_state & State.Slashing) == State.Slashing)
                {
                    FinishSlashing();
                }
                else
                {
                    FinishMoveWeaponUp();
                }
            }
        }
        else if ((_state & State.Throwing) == State.Throwing)
        {
            // The grenade leaves the hand 0.21 s after the throw animation starts, and the weapon
            // starts coming back up after 0.5 s. These checks are else-if, so at most one step
            // happens per frame.
            _timeSinceThrowingStart += Time.deltaTime;

            if (IsState(State.Throwing_swing) && _timeSinceThrowingStart > THROW_DETACH_DELAY)
            {
                grenade.transform.parent = null;
                grenade.Throw(_playerCameraTransform.forward);
                ClearState(State.Throwing_swing);
            }
            else if (_timeSinceThrowingStart > THROW_ANIM_TIME)
            {
                MoveWeaponUp();
            }
        }
        else if ((_state & State.Injecting) == State.Injecting)
        {
            _timeSinceUsingSyrineStart += Time.deltaTime;
            
            if (_timeSinceUsingSyrineStart > INJECTION_ANIM_TIME)
            {
                MoveWeaponUp();
            }
        }
        else if ((_state & State.Slashing) == State.Slashing)
        {
            // Slash timeline, measured from StartSlashingAnim: collider on after 0.05 s, off after
            // 0.25 s, weapon up after 0.5 s. The stab flags keep each collider toggle to a single
            // frame.
            _timeSinceUsingKnifeStart += Time.deltaTime;

            if (!IsAnyState(State.Slashing_stabStarted | State.Slashing_stabStopped) && _timeSinceUsingKnifeStart > SLASHING_STAB_START)
            {
                SetState(State.Slashing_stabStarted);
                
                knifeCollider.SetActive(true);
            }
            else if (!IsState(State.Slashing_stabStopped) && _timeSinceUsingKnifeStart > SLASHING_STAB_STOP)
            {
                SetState(State.Slashing_stabStopped);
                
                knifeCollider.SetActive(false);
            }
            else if (_timeSinceUsingKnifeStart > SLASHING_ANIM_TIME)
            {
                MoveWeaponUp();
            }
        }
        else if ((_state & State.Reloading) == State.Reloading)
        {
            // Once the weapon's Cooldown has passed, FinishReload(false) refills the clip and
            // returns to idle.
            _timeSinceReloadStart += Time.deltaTime;
            
            if (_timeSinceReloadStart > _currWeaponCooldown)
            {
                FinishReload(false);
            }
        }
        else if ((_state & State.Shooting) == State.Shooting && _timeLeftToNextShot <= 0)
        {
            // A special weapon can hold a shot back. The timer then stays at or below zero, and
            // the check repeats next frame.
            if (_isCurrentWeaponSpecial)
            {
                if (_weaponry.CurrWeaponScpecialController.CanShoot)
                {                    
                    Shoot();
                }
            }
            else
            {
                Shoot();
            }
        }
        else if (_actionsQueue.Count > 0)
        {
            ExecuteEncueuedAction();
        }
    }

    /// <summary>
    /// Places a cube at (0, -100, 0) and casts a ray at it from 5 units back along the z axis. At
    /// the hit point it creates one metal bullet decal and one blood decal, then destroys the cube.
    /// </summary>
    public void PreloadDynamicDecals()
    {
        Vector3 screenPosition = new Vector3(0, -100, 0);
        Vector3 position = new Vector3(screenPosition.x, screenPosition.y, screenPosition.z - 5);

        GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        obj.transform.position = screenPosition;
        obj.transform.localScale = new Vector3(1, 1, 1);
        BoxCollider col = obj.AddComponent<BoxCollider>();

        hitRay = new Ray(position, screenPosition - position);

        if (Physics.Raycast(hitRay, out hitInfo))
        {
            GetComponent<PlayerBulletDecals>().CreateMetalBullet(hitInfo.point, hitRay, hitInfo);
            gameObject.GetComponent<BloodDecals>().CreateBloodDecal(hitInfo.point, hitRay, hitInfo);

            Destroy(obj);
        }
    }

    /// <summary>
    /// One-time setup: weapon i becomes equipped index i, and Weaponry starts on index 0. Baked-in
    /// gears are appended after the weapons, so skin list positions line up with weapon positions.
    /// An empty list makes the _equippedWeapons[0] read throw. Loading finishes asynchronously in
    /// OnGearObjectsAquired.
    /// </summary>
    public void SetEquippedWeapons(List<WeaponItem> equippedWeapons, List<WeaponSkin> equippedWeaponsSkins = null)
    {
        if (_areWeaponsLoaded)
        {
            DDebug.LogError("Trying to set Equipped Weapons but they are already set", LogTags.defaultTag);
            return;
        }

        _areWeaponsLoaded = true;

        _equippedWeapons = new List<int>();
        
        for (int i = 0; i < equippedWeapons.Count; i++)
        {
            _equippedWeapons.Add(i);
        }

        _weaponry = new Weaponry(equippedWeapons, _equippedWeapons[0]);

        var gearItems = new List<GearItem>(equippedWeapons.ToArray());
        if (bakedInGears != null)
        {
            gearItems.AddRange(bakedInGears);
        }
        StartCoroutine(GetGearObjects(gearItems, equippedWeaponsSkins, OnGearObjectsAquired));
    }

    /// <summary>
    /// Taunt and hit sounds play through the shared AudioSource only when player sounds are
    /// enabled; a missing sound asset plays nothing.
    /// </summary>
    public void PlayerTargetBoardTauntSound(bool alwaysPlay = false)
    {
        SoundAsset targetBoardTauntSound = playerSoundSet.getTargetBoardTauntSound(alwaysPlay);

        if (targetBoardTauntSound && _playerManager.PlayerSoundsEnabled)
        {
            _audioSource.PlayOneShot(targetBoardTauntSound.clip, targetBoardTauntSound.volume);
        }
    }
    
    public void PlayerKillTauntSound()
    {
        SoundAsset enemyKillSound = playerSoundSet.getKillTauntSound();
        
        if (enemyKillSound && _playerManager.PlayerSoundsEnabled)
        {
            _audioSource.PlayOneShot(enemyKillSound.clip, enemyKillSound.volume);
        }
    }
    
    public void PlayerHeadshotTauntSound()
    {
        SoundAsset enemyHeadshotsound = playerSoundSet.getHeadshotTauntSound();
        
        if (enemyHeadshotsound && _playerManager.PlayerSoundsEnabled)
        {
            _audioSource.PlayOneShot(enemyHeadshotsound.clip, enemyHeadshotsound.volume);
        }
    }

    /// <summary>
    /// With an audioSourceObject, the metal clip plays on that object's AudioSource as well as on
    /// this one.
    /// </summary>
    public void PlayMetalHitSound(GameObject audioSourceObject = null)
    {
        AudioClip metalSound = playerSoundSet.GetMetalSound();

        if (metalSound && _playerManager.PlayerSoundsEnabled)
        {
            if (audioSourceObject != null)
            {
                audioSourceObject.SafeComponent<AudioSource>().PlayOneShot(metalSound);
            }
            PlayHitSound(metalSound);
        }
    }

    public void PlayHitSound(AudioClip sound)
    {
        if (_audioSource != null && sound != null && _playerManager.PlayerSoundsEnabled)
        {
            _audioSource.PlayOneShot(sound);
        }
    }

    /// <summary>
    /// Starting or replacing the boost restarts its timer, and clearing the cached damage makes the
    /// multiplier apply from the next shot.
    /// </summary>
    public bool ApplyAwesomeAmmo(AwesomeAmmoItem item)
    {
        _awesomeAmmoItem = item;
        _awesomeAmmoElapsed = 0;
        cachedDamage = -1;
        return true;
    }

    /// <summary>
    /// When mega clips overlap, only the first one saves the real clip count. A second boost
    /// therefore restores the original count instead of the INFINITY_BULLETS value.
    /// </summary>
    public bool ApplyMegaClip(MegaClipItem megaClip)
    {
        if (!_initialized)
        {
            return false;
        }
        if (_megaClipItem == null)
        {
            _previousBulletsLeft = _weaponry.CurrWeaponState.clipBulletsLeft;
        }
        _megaClipItem = megaClip;
        _megaClipElapsed = 0;
        _weaponry.CurrWeaponState.clipBulletsLeft = INFINITY_BULLETS;
        return true;
    }
    
    public bool IsEnqueued(State action)
    {
        return _actionsQueue.Contains(action);
    }

    public void SetPlayerBody(GameObject obj)
    {
        playerBody = obj;
    }

    public void SetKnifeRenderer(GameObject obj)
    {
        knifeRenderer = obj;
    }

    public void SetKnifeCollider(GameObject obj)
    {
        knifeCollider = obj;
    }
    
    public void SetAdrenalineRenderer(GameObject obj)
    {
        adrenalineRenderer = obj;
    }

    public void SetGrenadeBone(GameObject obj)
    {
        grenadeBone = obj;
    }
    
    /// <summary>
    /// Returns false when nothing changes or the request is refused, and true when the zoom starts
    /// or is deferred.
    /// </summary>
    public bool SetZoomMode(bool value)
    {
        if (value == _zoomMode)
        {
            return false;
        }

        if (!_initialized)
        {
            return false;
        }

        if (!_weaponry.CurrWeaponItem.aimModeAvailable)
        {
            return false;
        }

        // This is reached only when value differs from _zoomMode, so the comparison yields false
        // and a zoom change during the zoom animation is refused.
        if (IsState(State.Zooming) )
        {
            return _zoomMode == value;
        }
        
        // While a longer action runs, a zoom-out is queued and later toggles _zoomMode; a zoom-in
        // is dropped. Both cases report true.
        if (IsAnyState(State.Reloading | State.Switching | State.Throwing | State.Injecting | State.Slashing))
        {
            if (!value)
            {
                EnqueueAction(State.Zooming);
            }
            return true;
        }

        if (!_zoomingEnabled && value)
        {
            return false;
        }

        // Zooming stays set for AIM_ANIM_TIME. Meanwhile shooting, reloading and switching queue
        // themselves, and item actions are refused.
        _zoomMode = value;

        _timeSinceZoomingStart = 0;
        RemoveActionFromQueue(State.Zooming);

        var interrupted = InterruptInterruptableStates(State.Zooming);

        SetAnimation(WeaponAnim.idle, _zoomMode, -1, AIM_ANIM_TIME, interrupted);
        SetState(State.Zooming);
        CameraZoom(_zoomMode);
        UpdateAimSign();
        UpdateMuzzleFlash();

        // When zoomed with a collimator sight, the hands are hidden. Otherwise they come back,
        // unless the whole rig is hidden.
        if (_zoomMode && !_weaponry.CurrWeaponItem.noColimator)
        {
            MakeHandsInvisible();
        }
        else if(!_isMajorHidden)
        {
            MakeHandsVisible();
        }

        return true;
    }

    /// <summary>
    /// Leaves zoom at once and snaps to the shoot pose with zero blend time; it does nothing when
    /// not zoomed.
    /// </summary>
    public void ForceCorrectPositionForKillCam()
    {
        if (!_initialized)
        {
            return;
        }
        if (_zoomMode)
        {
            SetZoomMode(false);
            SetAnimation(WeaponAnim.startShoot, false, -1, 0f, false);
        }
    }

    public void ZoomCameraWithoutAiming(bool zoom = false, bool setInstantly = false)
    {
        CameraZoom(_zoomMode, setInstantly);
    }

    /// <summary>
    /// Refused when already walking or when a walk is queued. During a reload, throw, injection or
    /// slash the walk is queued. Otherwise Walking replaces Idle, and only the movement part of the
    /// animation state changes.
    /// </summary>
    public bool WalkWithWeapon()
    {
        if (IsState(State.Walking) || IsEnqueued(State.Walking))
        {
            return false;
        }

        if (IsAnyState(State.Reloading | State.Throwing | State.Injecting | State.Slashing))
        {
            EnqueueAction(State.Walking);
            return true;
        }

        SetState(State.Walking);
        ClearState(State.Idle);

        RemoveActionFromQueue(State.Walking);
        
        SetAnimation(WeaponAnim.walk, _zoomMode, -1, 0.15f, false);
        
        return true;
    }

    /// <summary>
    /// Refused while any state other than Walking or Idle is set, so idle never cuts into an
    /// action. It also clears Walking and any queued walk.
    /// </summary>
    public bool SetIdle(float blendTime = 0.15f, float duration = -1, bool rewindFadingOutAnimation = false)
    {
        if (IsAnyStateExcept(State.Walking | State.Idle))
        {
            return false;
        }
        SetAnimation(WeaponAnim.idle, _zoomMode, duration, blendTime, rewindFadingOutAnimation);
        SetState(State.Idle);
        ClearState(State.Walking);
        RemoveActionFromQueue(State.Walking);
        return true;
    }
    
    /// <summary>
    /// Holding the trigger is represented by the Shooting flag; Update then fires each time the
    /// shot delay runs out. In blocked states the request is queued instead.
    /// </summary>
    public bool ShootStart()
    {
        if (!_initialized || !_deadlyWeaponsEnabled)
        {
            return false;
        }

        if (IsState(State.Shooting))
        {
            return false;
        }

        if (IsAnyState(State.Zooming | State.Reloading | State.Switching | State.Throwing | State.Injecting | State.Slashing))
        {
            EnqueueAction(State.Shooting);
            return true;
        }

        // A leftover positive delay is kept, so a trigger pressed 0.05 s after the last shot still
        // waits 0.05 s; a negative remainder is reset to zero.
        _timeLeftToNextShot = _timeLeftToNextShot > 0 ? _timeLeftToNextShot : 0;

        if (_isCurrentWeaponSpecial)
        {
            _weaponry.CurrWeaponScpecialController.OnShootingStart();
        }
        SetState(State.Shooting);
        RemoveActionFromQueue(State.Shooting);

        return true;
    }

    /// <summary>
    /// Releasing the trigger also drops a queued shooting request, so a trigger released during a
    /// reload does not start firing afterwards.
    /// </summary>
    public void ShootStop()
    {
        if (!_initialized)
        {
            return;
        }
        RemoveActionFromQueue(State.Shooting);
        StopShooting();
    }
    
    /// <summary>
    /// Refused when reloading is disabled or the clip is full, while an already running reload
    /// counts as success. During the zoom animation, a single shot, a switch or an item action, the
    /// reload is queued.
    /// </summary>
    public bool Reload(bool isManualReload = false)
    {
        _isManualReload = isManualReload;
        if (!_initialized)
        {
            return false;
        }
        if (!_reloadingEnabled || _weaponry.CurrWeaponState.clipBulletsLeft == _weaponry.CurrWeaponItem.ClipCapacity)
        {
            return false;
        }
        if (IsState(State.Reloading))
        {
            return true;
        }
        if (IsAnyState(State.Zooming | State.Shooting_singleShot | State.Switching | State.Throwing | State.Injecting | State.Slashing))
        {
            EnqueueAction(State.Reloading);
            return true;
        }
        // In zoom mode the reload is queued ahead of a zoom-out. Sniper rifles also queue a zoom
        // toggle, which runs after the reload because the queue is oldest first, so the view zooms
        // back in.
        if (_zoomMode)
        {
            EnqueueAction(State.Reloading);
                SetZoomMode(false);
                if (CurrentWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE)
                {
                    EnqueueAction(State.Zooming);
                }
            return true;
        }

        // Reload time is the weapon's Cooldown. If shooting is interrupted here, it is re-queued
        // so that fire resumes after the refill.
        _timeSinceReloadStart = 0;
        RemoveActionFromQueue(State.Reloading);

        var interrupted = InterruptInterruptableStates(State.Reloading);
        _currWeaponCooldown = _weaponry.CurrWeaponItem.Cooldown;

        SetState(State.Reloading);
        if (_isManualReload)
        {
            Evt.Dispatch("PlayerWeapon.WeaponReloaded");
        }
        SetAnimation(WeaponAnim.reload, _zoomMode, _currWeaponCooldown, 0.3f, false);

        if (_isCurrentWeaponSpecial)
        {
            _weaponry.CurrWeaponScpecialController.OnReload();
        }

        // Any earlier pending reload sound is cancelled, so overlapping reloads play one clip,
        // delayed by the weapon's reloadSoundDelay.
        if (_weaponry.CurrWeaponSounds.reloadSound && _playerManager.PlayerSoundsEnabled)
        {
            CancelReloadSound();
            _reloadSoundDelayedCall = Delayed.Call(_weaponry.CurrWeaponSounds.reloadSoundDelay, () =>
            {
                _audioSource.PlayOneShot(_weaponry.CurrWeaponSounds.reloadSound);
            }, null);
        }

        if (CurrentWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE && IsInZoomMode)
        {
            EnqueueAction(State.Zooming);
        }

        return true;
    }
    
    /// <summary>
    /// Unlike reloads, item actions are refused rather than queued while another action or the zoom
    /// animation runs. In zoom mode the throw waits for the zoom-out, and HandGrenadeUsed is sent
    /// as soon as the throw is accepted.
    /// </summary>
    public bool ThrowGrenade()
    {
        if (!_initialized || !_deadlyWeaponsEnabled)
        {
            return false;
        }

        if (!ShootingEnabled || IsAnyState(State.Zooming | State.Switching | State.Throwing | State.Injecting | State.Slashing))
        {
            return false;
        }

        if (_zoomMode)
        {
            EnqueueAction(State.Throwing);
            SetZoomMode(false);
			Evt.Dispatch("HandGrenadeUsed");

            return true;
        }
        
        // The grenade is spawned hidden on grenadeBone now, and StartThrowAnim shows it once the
        // weapon is down.
        _timeSinceThrowingStart = 0;

        grenade = Instantiate(grenadePrefab, grenadeBone.transform.position, Quaternion.identity).GetComponent<HandGrenade>();
        grenade.transform.parent = grenadeBone.transform;
        grenade.gameObject.SetActive(false);

        // Interrupting first matters, because an active reload would otherwise make MoveWeaponDown
        // refuse.
        RemoveActionFromQueue(State.Throwing);
        InterruptInterruptableStates(State.Throwing);
        MoveWeaponDown();
        SetState(State.Throwing);
		Evt.Dispatch("HandGrenadeUsed");

        return true;
    }

    /// <summary>
    /// The bullet time item is stored for the queued path and for FinishInjection. The syringe
    /// model is shown now, but bullet time is applied only when the injection finishes.
    /// </summary>
    public bool UseAdrenaline(BulletTimeItem bulletTimeItem)
    {
        if (!_initialized)
        {
            return false;
        }
        
        if (!ShootingEnabled || IsAnyState(State.Zooming | State.Switching | State.Throwing | State.Injecting | State.Slashing))
        {
            return false;
        }

        _bulletTimeItem = bulletTimeItem;

        if (_zoomMode)
        {
            EnqueueAction(State.Injecting);

            SetZoomMode(false);

            return true;
        }
        
        _timeSinceUsingSyrineStart = 0;

        adrenalineRenderer.SetActive(true);
        RemoveActionFromQueue(State.Injecting);
        InterruptInterruptableStates(State.Injecting);
        MoveWeaponDown();
        SetState(State.Injecting);

        return true;
    }
    
    /// <summary>
    /// Stab flags left by an earlier slash are cleared first, so the new slash timeline starts
    /// fresh.
    /// </summary>
    public bool UseKnife()
    {
        if (!_initialized || !_deadlyWeaponsEnabled)
        {
            return false;
        }
        
        if (!ShootingEnabled || IsAnyState(State.Zooming | State.Switching | State.Throwing | State.Injecting | State.Slashing))
        {
            return false;
        }

        ClearState(State.Slashing_stabStopped);
        ClearState(State.Slashing_stabStarted);
        
        if (_zoomMode)
        {
            EnqueueAction(State.Slashing);
            
            SetZoomMode(false);
            
            return true;
        }

        _timeSinceUsingKnifeStart = 0;
        
      knifeRenderer.SetActive(true);
        RemoveActionFromQueue(State.Slashing);
        InterruptInterruptableStates(State.Slashing);
        MoveWeaponDown();
        SetState(State.Slashing);

        return true;
    }

    /// <summary>
    /// Switches to _equippedWeapons[1], the previously used weapon. With weapons 0, 1 and 2 and
    /// weapon 0 current, Switch picks 1 and the order becomes 1, 0, 2. The next Switch returns to
    /// 0, and weapon 2 is reached only through SwitchTo.
    /// </summary>
    public bool Switch()
    {
        cachedDamage = -1;

        if (!_initialized)
        {
            return false;
        }
        
        if (_equippedWeapons.Count < 2)
        {
            return false;
        }
        
        return SwitchTo(_equippedWeapons[1]);
    }

    /// <summary>
    /// Weaponry turns the key into an index, and that index goes through the same validation in
    /// SwitchTo(int).
    /// </summary>
    public bool SwitchTo(string weaponKey)
    {
        cachedDamage = -1;

        if (!_initialized)
        {
            return false;
        }

        return SwitchTo(_weaponry.GetWeaponIndex(weaponKey));
    }

    /// <summary>
    /// One entry per gear item, in load order; bundle coroutines fill their entries in place by
    /// index.
    /// </summary>
    List<GearObjectData> _gearObjectsData;

    /// <summary>
    /// Count of bundle coroutines still running; GetGearObjects waits for it to reach zero.
    /// </summary>
    int _numWorkingCoroutines;

    /// <summary>
    /// For each gear item, a child of playerBody named after the item's key is used as it is.
    /// Otherwise a placeholder entry is added, and a bundle load fills it later. StartCoroutine
    /// runs each loader up to its first yield, so the counter is already raised before the wait
    /// loop checks it.
    /// </summary>
    IEnumerator GetGearObjects(List<GearItem> gearItems, List<WeaponSkin> weaponsSkins, Action<List<GearObjectData>> onGearObjectsAquired)
    {
        int numGearItems = gearItems.Count;
        
        _gearObjectsData = new List<GearObjectData>();

        _numWorkingCoroutines = 0;
        
        for (int i = 0; i < numGearItems; i++)
        {
            GearItem currGearItem = gearItems[i];            

            string currSkinKey;

            // Skins line up with gear items by position. Baked-in gears after the weapons, and
            // missing entries, fall back to GetSkinFilenameFor.
            if (weaponsSkins != null && weaponsSkins.Count > i && weaponsSkins[i] != null)
            {
                currSkinKey = weaponsSkins[i].uniqueKey;
            }
            else
            {
                currSkinKey = GetSkinFilenameFor(currGearItem);
            }


            string currGearKey = currGearItem.itemKey;

            GearObjectData gearObjectData = new GearObjectData();

            for (int j = 0; j < playerBody.transform.childCount; j++)
            {
                Transform child = playerBody.transform.GetChild(j);

                if (child.name == currGearKey)
                {
                    gearObjectData.gameObject = child.gameObject;
                    gearObjectData.isPrefab = false;

                    break;
                }
            }

            if (gearObjectData.gameObject == null)
            {
                gearObjectData.isPrefab = true;
                
                _gearObjectsData.Add(gearObjectData);

                StartCoroutine(GetPrefabAndSkinFromBundle(("weapon_" + currGearKey), currGearKey, currSkinKey, i));
            }
            else
            {
                _gearObjectsData.Add(gearObjectData);
            }
        }

        while (_numWorkingCoroutines > 0)
        {
            yield return null;
        }

        DDebug.Log("all weapons from bundles loaded", LogTags.defaultTag);

        // Entries whose loads produced no object are removed from the end backwards, so the
        // remaining indices stay valid during removal.
        for (int i = _gearObjectsData.Count - 1; i > -1; i--)
        {
            if (_gearObjectsData[i].gameObject == null)
            {
                _gearObjectsData.RemoveAt(i);
            }
        }

        onGearObjectsAquired(_gearObjectsData);

    }

    /// <summary>
    /// Non-weapon gear has no skin. The loop walks the skins from last to first, so it stops on the
    /// equipped skin when present and otherwise ends on the lowest-index non-null skin. With skins
    /// [null, A, B], an equipped B gives B, and an unknown key gives A. The result is the skin's
    /// inGameMaterialName, used as a texture name in the weapon's bundle.
    /// </summary>
    private string GetSkinFilenameFor(GearItem gearItem)
    {
        if (!(gearItem is WeaponItem))
        {
            return string.Empty;            
        }

        WeaponSkin defaultSkin = null;
        
        string equippedSkinKey = PersistentDataAccessors.GetEquippedSkin(gearItem.itemKey);

        bool hasAnySkin = false;

        WeaponSkin[] availableSkins = ((WeaponItem)gearItem).availableSkins;

        for (int i = availableSkins.Length - 1; i > -1; i--)
        {
            WeaponSkin skin = availableSkins[i];

            if (skin != null)
            {
                defaultSkin = skin;

                if (skin.uniqueKey == equippedSkinKey)
                {
                    hasAnySkin = true;
                    break;
                }
            }
        }

        if (!(string.IsNullOrEmpty(equippedSkinKey)) && !hasAnySkin)
        {
            DDebug.LogError("Cant find equipped custom skin for \"" + gearItem.itemKey + "\" in its WeaponItem", LogTags.defaultTag);
        }
        if (defaultSkin == null)
        {
            DDebug.LogError("Cant find any skin for \"" + gearItem.itemKey + "\" in its WeaponItem", LogTags.defaultTag);
            return string.Empty;
        }

        return defaultSkin.inGameMaterialName;
    }

    /// <summary>
    /// Loads the prefab and then the skin texture from the lower-cased bundle named after the gear
    /// key, writing both into the entry at gearObjectsDataIndex. A failed prefab load leaves the
    /// entry's gameObject null, so GetGearObjects drops it. The counter is decremented on every
    /// path, failures included.
    /// </summary>
    IEnumerator GetPrefabAndSkinFromBundle(string bundleName, string prefabName, string skinName, int gearObjectsDataIndex)
    {
        _numWorkingCoroutines++;

        AssetBundleLoadAssetOperation loadAssetOp = AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), prefabName, typeof(GameObject));

        if (loadAssetOp == null)
        {
            DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \"" + prefabName + "\" prefab is inside it.", LogTags.defaultTag);
        }
        else
        {
            while (!loadAssetOp.IsDone())
            {
                yield return null;
            }

            _gearObjectsData[gearObjectsDataIndex].gameObject = loadAssetOp.GetAsset<GameObject>();
        }

        if (!(string.IsNullOrEmpty(skinName)))
        {
            loadAssetOp = AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), skinName, typeof(Texture2D));
            
            if (loadAssetOp == null)
            {
                DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \"" + skinName + "\" Texture is inside it.", LogTags.defaultTag);
            }
            else
            {
                while (!loadAssetOp.IsDone())
                {
                    yield return null;
                }

                _gearObjectsData[gearObjectsDataIndex].texture = loadAssetOp.GetAsset<Texture2D>();
            }
        }

        _numWorkingCoroutines--;
    }
    
    /// <summary>
    /// Bundle prefabs are instantiated under playerBody and renamed to the prefab's name, dropping
    /// Unity's "(Clone)" suffix. Objects with a WeaponObject component become Weaponry's weapon
    /// objects, and each GearObject's animation clips are added to the shared animation controller.
    /// </summary>
    private void OnGearObjectsAquired(List<GearObjectData> gearObjectsData)
    {
        List<GameObject> allWeaponObjectsOnPlayer = new List<GameObject>();

        for (int i = 0; i < gearObjectsData.Count; i++)
        {
            GearObjectData gearObjectData = gearObjectsData[i];
            
            if (gearObjectData.gameObject == null)
            {
                continue;
            }
            
            GameObject gearGameObject;

            if (gearObjectData.isPrefab)
            {
                gearGameObject = GameObject.Instantiate(gearObjectData.gameObject);
                gearGameObject.transform.parent = playerBody.transform;
                
                gearGameObject.name = gearObjectData.gameObject.name;
            }
            else
            {
                gearGameObject = gearObjectData.gameObject;
            }                        
            
            if (gearGameObject.GetComponent<WeaponObject>() != null)
            {
                allWeaponObjectsOnPlayer.Add(gearGameObject);
            }
            
            GearObject gearObject = gearGameObject.GetComponent<GearObject>();

            if (gearObject)
            {
                AnimationStateSet animations = gearObject.animations;

                {
                    int numAnimations = animations.Count;

                    for (int j = 0; j < numAnimations; j++)
                    {
                        AnimationClip animationClip = animations.GetClipAt(j);

                        _animationController.stateSet.AddState(animationClip, animations.GetSetForAnim(animationClip), -1);
                    }
                }

                SkinnedMeshRenderer skinnedMeshRenderer = gearObject.meshObject.GetComponent<SkinnedMeshRenderer>();
                // The skin goes onto a new Material copied from the renderer's shared material, or
                // onto a Mobile/Diffuse one, so the source material keeps its texture.
                if (gearObjectData.texture != null)
                {
                    Material newMaterial;
                    if (skinnedMeshRenderer.sharedMaterial != null)
                    {
                        newMaterial = new Material(skinnedMeshRenderer.sharedMaterial);

                    }
                    else
                    {
                        newMaterial = new Material(Shader.Find("Mobile/Diffuse"));
                    }
                    newMaterial.mainTexture = gearObjectData.texture;
                    skinnedMeshRenderer.sharedMaterial = newMaterial;
                }
            }
            else
            {
                DDebug.LogError("Loaded gear object prefab \"" + gearGameObject.name + "\" has no <GearObject> component", LogTags.defaultTag);
            }
        }
        
        // Only from here can Initialize select a weapon, and listeners of the initialized event
        // see _initialized already true.
        _weaponry.SetWeaponObjects(allWeaponObjectsOnPlayer);
        
        Initialize();

        Evt.Dispatch("PlayerWeapon.PlayerWeaponInitialized");
    }
    
    private void CheckInspectorReferences()
    {
        if (cameraZoomController == null)
        {
            DDebug.LogError("Camera zoom controller was not set.", LogTags.defaultTag);
        }
    }

    private void CheckCachedComponents()
    {
    }

    /// <summary>
    /// Builds the controller's state strings, using a single space for blank fields. Zoom mode
    /// selects the crouch posture, reload forces stand and clears movement, and walk changes only
    /// the movement field. A positive customDuration sets the animation length; otherwise the
    /// current length is read back. Returns the duration used.
    /// </summary>
    private float SetAnimation(WeaponAnim anim, bool isInZoomMode, float customDuration = -1, float customBlendTime = -1, bool rewindFadingOutAnimation = false)
    {
        if (anim == WeaponAnim.walk)
        {
            _animationController.stateMoving = "walk";
        }
        else
        {
            _animationController.stateDirection = " ";
            _animationController.stateMoving = "idle";
            _animationController.statePosture = isInZoomMode ? "crouch" : " ";
            _animationController.stateAction = " ";
            _animationController.stateWeapon = _weaponry != null ? _weaponry.CurrWeaponItem.animationWeaponName : " ";
            _animationController.stateKind = " ";

            if (anim == WeaponAnim.idle)
            {
                _animationController.stateAction = "idle";
            }
            else if (anim == WeaponAnim.startShoot)
            {
                _animationController.stateAction = "shoot";
            }
            else if (anim == WeaponAnim.reload)
            {
                _animationController.stateAction = "reload";
                _animationController.stateMoving = " ";
                _animationController.statePosture = "stand";
            }
            else if (anim == WeaponAnim.throwGrenade)
            {
                _animationController.stateAction = "throwItem";
            }
            else if (anim == WeaponAnim.useAdrenaline)
            {
                _animationController.stateAction = "useSyringe";
            }
            else if (anim == WeaponAnim.useKnife)
            {
                _animationController.stateAction = "useKnife";
            }
            else if (anim == WeaponAnim.hideWeapon)
            {
                _animationController.stateAction = "hideWeapon";
            }
            else if (anim == WeaponAnim.showWeapon)
            {
                _animationController.stateAction = "showWeapon";
            }
            else
            {
                DDebug.LogError("Attempt to set animation that is not handled", LogTags.defaultTag);
            }
        }

        if (customDuration > 0)
        {
            _animationController.SetCurrentLength(customDuration);
        }
        else
        {
            customDuration = _animationController.GetCurrentLength();
        }

        // Blend time defaults to 0.1 s and is capped at the duration; a 0.05 s duration turns a
        // 0.1 s blend into 0.05 s.
        if (customBlendTime < 0)
        {
            customBlendTime = 0.1f;
        }
        
        if (customBlendTime > customDuration)
        {
            customBlendTime = customDuration;
        }
        
        _animationController.SetCurrentAnim(customBlendTime, false, true, rewindFadingOutAnimation);
        _animationController.UpdateStates();
        
        return customDuration;
    }


    /// <summary>
    /// Stops whatever a new action may cut into. A reload past half its time counts as done: with a
    /// 2 s Cooldown, an interruption at 1.2 s refills the clip silently, while at 0.8 s the reload
    /// is queued to start over. Held shooting stops and is queued again if the interrupter is a
    /// reload. Returns whether a reload, held shooting or a single shot was in progress.
    /// </summary>
    private bool InterruptInterruptableStates(State interruptingState)
    {
        bool wasInterrupted = false;
        if (IsState(State.Reloading) && interruptingState != State.Reloading)
        {
            ClearState(State.Reloading);
            if (_timeSinceReloadStart >= _currWeaponCooldown * 0.5f)
            {
                FinishReload(true);
            }
            else
            {
                EnqueueAction(State.Reloading);
            }
            wasInterrupted = true;
        }
        if (IsState(State.Shooting) && interruptingState != State.Shooting)
        {
            StopShooting();
            if (interruptingState == State.Reloading)
            {
                EnqueueAction(State.Shooting);
            }
            wasInterrupted = true;
        }
        if (IsState(State.Shooting_singleShot) && interruptingState != State.Shooting_singleShot)
        {
                wasInterrupted = true;
        }
        CancelStopShootingAnimation();

        return wasInterrupted;
    }

    /// <summary>
    /// The zoom controller is re-enabled on every call, and setInstantly skips its transition.
    /// </summary>
    private void CameraZoom(bool zoomIn, bool setInstantly = false)
    {
        cameraZoomController.enabled = true;

        cameraZoomController.ZoomEnabled = zoomIn;

        if (setInstantly)
        {
            cameraZoomController.SetInstantly();
        }
    }

    /// <summary>
    /// The aim sign is hidden in zoom mode unless the weapon's alwaysShowSign keeps it visible.
    /// </summary>
    private void UpdateAimSign()
    {
        if (aimSign != null)
        {
            aimSign.SetActive(!_zoomMode || CurrentWeapon.alwaysShowSign);
        }
        else
        {
            DDebug.LogWarning("Aim sign is null!!.", LogTags.defaultTag);
        }
    }
    
    /// <summary>
    /// Makes the index current in Weaponry, hooks up the weapon's special controller if it has one,
    /// moves the index to the front of _equippedWeapons and records the weapon key as last used. An
    /// invalid or unequipped index changes nothing.
    /// </summary>
    private bool SetCurrWeaponIndex(int index)
    {
        if (!IsWeaponIndexValid(index))
        {
            return false;
        }

        _weaponry.SetCurrWeapon(index);

        if (_weaponry.CurrWeaponScpecialController != null)
        {
            _isCurrentWeaponSpecial = true;

            _weaponry.CurrWeaponScpecialController.SetItem(_weaponry.CurrWeaponItem, _weaponry.CurrWeaponSounds);
        }
        else
        {
            _isCurrentWeaponSpecial = false;
        }

        for (int i = 0; i < _equippedWeapons.Count; i++)
        {
            if (_equippedWeapons[i] == index)
            {
                _equippedWeapons.RemoveAt(i);
            }
        }
        _equippedWeapons.Insert(0, index);

        _currWeaponAccuracy = _weaponry.CurrWeaponItem.Accuracy;

        if (EquipmentManager.Instance != null)
        {
            EquipmentManager.LastWeaponUsed = _weaponry.CurrWeaponItem.itemKey;
        }

        return true;
    }

    /// <summary>
    /// A valid index is one known to Weaponry and currently equipped; only the second failure is
    /// logged here.
    /// </summary>
    private bool IsWeaponIndexValid(int index)
    {
        if (!_weaponry.IsWeaponIdexValid(index))
        {
            return false;
        }

        if (!_equippedWeapons.Contains(index))
        {
            DDebug.LogError("Attempt to use weapon index that is not currently equipped", LogTags.defaultTag);
            return false;
        }

        return true;
    }
    
    private bool SwitchTo(int index)
    {
        // Only an equipped weapon is stored as the target, so a queued Switching action or the
        // switch in progress uses the latest valid request.
        if (!IsWeaponIndexValid(index))
        {
            return false;
        }
        _switchingToIndex = index;

        if (!_switchingEnabled)
        {
           return false;    
        }

        // A switch still in its hiding phase reads the updated target when it reaches
        // StartSwitchSecondPhase.
        if (IsState(State.Switching))
        {
            return true;
        }
        
        // Item actions refuse the switch outright. The zoom animation or zoom mode defers it until
        // the view is zoomed out.
        if (IsAnyState(State.Throwing | State.Injecting | State.Slashing))
        {
            return false;
        }
        
        if (IsState(State.Zooming))
        {
            EnqueueAction(State.Switching);
            return true;
        }
        
        if (_zoomMode)
        {
            EnqueueAction(State.Switching);
            SetZoomMode(false);
            return true;
        }
      
        RemoveActionFromQueue(State.Switching);
        InterruptInterruptableStates(State.Switching);

        MoveWeaponDown();
        
        SetState(State.Switching);

        return true;
    }
    
    /// <summary>
    /// Starts the 0.1 s hide phase, which Update turns into the next step of a switch or item
    /// action. It is refused during the zoom animation, a reload or another hide or show. Callers
    /// set their action flag afterwards, so Update knows what follows.
    /// </summary>
    private bool MoveWeaponDown()
    {
        if (!_initialized)
        {
            return false;
        }
        if (IsAnyState(State.Zooming | State.Reloading | State.HidingWeapon | State.ShowingWeapon))
        {
            return false;
        }

        _timeSinceWeaponHideStart = 0;

        if (_isCurrentWeaponSpecial)
        {
            _weaponry.CurrWeaponScpecialController.OnWeaponHide();
        }

        RemoveActionFromQueue(State.HidingWeapon);

        var interrupted = InterruptInterruptableStates(State.HidingWeapon);

        SetState(State.HidingWeapon);
        SetAnimation(WeaponAnim.hideWeapon, _zoomMode, WEAPON_HIDE_TIME, WEAPON_HIDE_TIME, interrupted);

        return true;
    }

    /// <summary>
    /// Starts the 0.1 s show phase; when it ends, Update completes whichever action flag is still
    /// set. It is refused in the same states as MoveWeaponDown.
    /// </summary>
    private bool MoveWeaponUp()
    {
        if (!_initialized)
        {
            return false;
        }
        if (IsAnyState(State.Zooming | State.Reloading | State.HidingWeapon | State.ShowingWeapon))
        {
            return false;
        }

        _timeSinceWeaponShowStart = 0;

        if (_isCurrentWeaponSpecial)
        {
            _weaponry.CurrWeaponScpecialController.OnWeaponShow();
        }

        RemoveActionFromQueue(State.ShowingWeapon);

        var interrupted = InterruptInterruptableStates(State.ShowingWeapon);
        SetState(State.ShowingWeapon);
        SetAnimation(WeaponAnim.showWeapon, _zoomMode, WEAPON_SHOW_TIME, WEAPON_SHOW_TIME, interrupted);

        return true;
    }

    /// <summary>
    /// The zoom muzzle effect is used only while zoomed, and only for weapons that have a
    /// collimator and aim mode; SetReferences is then called on the flash component.
    /// </summary>
    private void UpdateMuzzleFlash()
    {
        if (_weaponry.CurrWeaponItem.noColimator || !_weaponry.CurrWeaponItem.aimModeAvailable)
        {
            _muzzleFlash.muzzleFx = _weaponry.CurrWeaponMuzzleFX;
        }
        else 
        {
            _muzzleFlash.muzzleFx = _zoomMode ? _weaponry.CurrWeaponMuzzleFXZoom : _weaponry.CurrWeaponMuzzleFX;
        }
        
        _muzzleFlash.SetReferences();
    }

    /// <summary>
    /// Does nothing while the rig is hidden; MakeWeaponsAndHandVisible shows the weapon object
    /// itself.
    /// </summary>
    private void ShowCurrWeapon()
    {
        if (_isMajorHidden)
            return;

        if (_weaponry.CurrWeaponGO != null)
        {
            _weaponry.CurrWeaponGO.SetActive(true);
        }
    }
    
    private void HideCurrWeapon()
    {
        if (_weaponry.CurrWeaponGO != null)
        {
            _weaponry.CurrWeaponGO.SetActive(false);
        }
    }

    /// <summary>
    /// Progress is sent as elapsed divided by Duration on "&lt;itemKey&gt;_timeUpdate", so 2.5 s
    /// into a 10 s boost sends 0.25. Time stops while shooting is disabled or boosts are paused. At
    /// the end "&lt;itemKey&gt;_end" fires and the damage cache is cleared.
    /// </summary>
    private void UpdateAwesomeAmmo()
    {
        if (ShootingEnabled && _awesomeAmmoItem != null && _playerManager.boostsArePaused == false)
        {
            _awesomeAmmoElapsed += Time.deltaTime;
            Evt<float>.Dispatch(_awesomeAmmoItem.itemKey + "_timeUpdate", _awesomeAmmoElapsed / _awesomeAmmoItem.Duration);
            if (_awesomeAmmoElapsed >= _awesomeAmmoItem.Duration)
            {
                Evt.Dispatch(_awesomeAmmoItem.itemKey + "_end");
                _awesomeAmmoItem = null;
                cachedDamage = -1;
            }
        }
    }

    /// <summary>
    /// Uses the same timing as UpdateAwesomeAmmo. At the end the saved clip count comes back, and
    /// an empty clip starts a reload.
    /// </summary>
    private void UpdateMegaClip()
    {
        if (ShootingEnabled && _megaClipItem != null && _playerManager.boostsArePaused == false)
        {
            _megaClipElapsed += Time.deltaTime;
            Evt<float>.Dispatch(_megaClipItem.itemKey + "_timeUpdate", _megaClipElapsed / _megaClipItem.Duration);
            if (_megaClipElapsed >= _megaClipItem.Duration)
            {
                Evt.Dispatch(_megaClipItem.itemKey + "_end");
                _megaClipItem = null;
                // The saved count is the current weapon's: a switch hands each weapon its own.
                _weaponry.CurrWeaponState.clipBulletsLeft = _previousBulletsLeft;
                CheckForReloading();
            }
        }
    }

    /// <summary>
    /// Runs when the old weapon is fully down: it hides that weapon, changes the current weapon and
    /// starts the show phase. During a mega clip the old weapon gets its saved count back, and the
    /// new weapon's count is saved before it is set to INFINITY_BULLETS.
    /// </summary>
    private void StartSwitchSecondPhase()
    {
        if (_weaponry.CurrWeaponGO != null)
        {
            HideCurrWeapon();
        }

        // The weapon switched from during a mega clip gets its own saved count back.
        if (_megaClipItem)
        {
            _weaponry.CurrWeaponState.clipBulletsLeft = _previousBulletsLeft;
        }

        if (!SetCurrWeaponIndex(_switchingToIndex))
        {
            return;
        }
        
        if (_megaClipItem)
        {
            _previousBulletsLeft = _weaponry.CurrWeaponState.clipBulletsLeft;
            _weaponry.CurrWeaponState.clipBulletsLeft = INFINITY_BULLETS;
        }

        UpdateMuzzleFlash();
        ShowCurrWeapon();
        UpdateAimSign();
        CancelStopShootingAnimation();
        MoveWeaponUp();
        SetState(State.Switching);
        // Score tracking and WeaponSwitch listeners are told about the new weapon.
        _scoreManager.WeaponUsed(_weaponry.CurrWeaponItem.LocalizedName);
        Evt<string>.Dispatch("PlayerWeapon.WeaponSwitch", _weaponry.CurrWeaponItem.itemKey);
    }

    
    /// <summary>
    /// The hand grenade becomes visible only now. Throwing_swing marks it as still held until
    /// Update releases it.
    /// </summary>
    private void StartThrowAnim()
    {
        grenade.gameObject.SetActive(true);
        SetState(State.Throwing_swing);
        SetAnimation(WeaponAnim.throwGrenade, _zoomMode);
    }

    private void StartInjectionAnim()
    {
        SetAnimation(WeaponAnim.useAdrenaline, _zoomMode);
    }
    
    private void StartSlashingAnim()
    {
        SetAnimation(WeaponAnim.useKnife, _zoomMode);
    }
    
    /// <summary>
    /// End of a plain show phase: the weapon returns to idle and reloads if the clip is empty.
    /// </summary>
    private void FinishMoveWeaponUp()
    {
        ClearState(State.ShowingWeapon);
        SetIdle(-1, -1, false);
        CheckForReloading();
    }
    
    private void FinishMoveWeaponDown()
    {
        ClearState(State.HidingWeapon);
    }
    
    /// <summary>
    /// The new weapon may arrive with an empty clip, so a reload can start right away.
    /// </summary>
    private void FinishSwitch()
    {
        ClearState(State.Switching);
        SetIdle(-1, -1, false);
        CheckForReloading();
    }

    /// <summary>
    /// silentMode is used when another action interrupts a late reload. The clip still fills, but
    /// the idle animation is left to that action.
    /// </summary>
    private void FinishReload(bool silentMode)
    {
        _weaponry.CurrWeaponState.clipBulletsLeft = _weaponry.CurrWeaponItem.ClipCapacity;
        _scoreManager.Reload();
        _timeSinceReloadStart = 0;
        ClearState(State.Reloading);

        RemoveActionFromQueue(State.Reloading);
        if (!silentMode)
        { 	
            SetIdle(0.1f, -1, false);
        }
    }
    
    /// <summary>
    /// Grenade, syringe and knife each report their gear item through "activateBonus" once their
    /// action completes.
    /// </summary>
    private void FinishThrowing()
    {
        CancelStopShootingAnimation();
        ClearState(State.Throwing);
        ClearState(State.Throwing_swing);
        
        SetIdle(0.1f, -1, false);
        
        if (_grenadeItem != null)
        {
            Evt<GearItem>.Dispatch("activateBonus", _grenadeItem); 
        }
    }

    /// <summary>
    /// Bullet time starts only here, after the weapon has come back up.
    /// </summary>
    private void FinishInjection()
    {
        ShowCurrWeapon();
        adrenalineRenderer.SetActive(false);

        MonoSingleton<PlayerManager>.instance.ApplyBulletTime(_bulletTimeItem);

        Evt<GearItem>.Dispatch("activateBonus", _bulletTimeItem);

        CancelStopShootingAnimation();

        ClearState(State.Injecting);
        
        SetIdle(0.1f, -1, false);
    }

    private void FinishSlashing()
    {
        CancelStopShootingAnimation();
        ClearState(State.Slashing);
        ClearState(State.Slashing_stabStopped);
        ClearState(State.Slashing_stabStarted);
        
        SetIdle(0.1f, -1, false);
        
        knifeRenderer.SetActive(false);

        knifeCollider.SetActive(false);

        if (_knifeItem != null)
        {
            Evt<GearItem>.Dispatch("activateBonus", _knifeItem);
        }
    }

    private void FinishZooming()
    {
        ClearState(State.Zooming);
    }


    /// <summary>
    /// Scratch fields reused by Update, Shoot and PreloadDynamicDecals in place of locals.
    /// </summary>
    private UnityEngine.Ray hitRay;
    private UnityEngine.RaycastHit hitInfo;
    private bool isTargettingEnemy;
    private GameObject collider;
    private EnemyPointer enemyPointer;
    private HandGrenade grenade;
    private Vector3 hitPosition;
    private Enemy enemy;
    private EnemyPointer pointer;
    private WeaponSoundsSet currWeaponSounds;
    private string hitObjectTag;
    private bool anyInteractiveObjHit;

    /// <summary>
    /// Fires one shot of bulletsPerShot pellets. Recoil, FOV shake, muzzle flash, score and one
    /// bullet off the clip happen once per shot, and the shot delay restarts. Each pellet takes a
    /// pooled bullet placed at the muzzle, using the zoom muzzle when one exists in zoom mode, and
    /// a randomly jittered camera ray passed to the emitter.
    /// </summary>
    private void Shoot()
    {
        if (CanShoot)
        {
            _cameraRecoil.Shoot();
            cameraZoomController.ShakeFov();
            _muzzleFlash.StartSingleShoot();
            _scoreManager.Shoot();
            _weaponry.CurrWeaponState.clipBulletsLeft--;
            
            _timeLeftToNextShot = _weaponry.CurrWeaponState.shootDelay;

            _lastBulletsHitPosition.Clear();
            _lastBullets.Clear();

            currWeaponSounds = _weaponry.CurrWeaponSounds;

            _currWeaponSettings = _weaponry.CurrWeaponItem;

            // Single-sound weapons play a random clip on every shot. Other weapons start one
            // random clip looping on the first shot, and StopShootingSound stops it.
            if (currWeaponSounds.shootSounds.Length > 0 && _playerManager.PlayerSoundsEnabled)
            {
                if (currWeaponSounds.shootSoundIsSingle == true)
                {
                    _audioSource.loop = false;
                    _audioSource.PlayOneShot(currWeaponSounds.shootSounds[UnityEngine.Random.Range(0, currWeaponSounds.shootSounds.Length)]);
                }
                else
                {
                    if (_isLoopedShootSound == false)
                    {
                        _audioSource.clip = currWeaponSounds.shootSounds[UnityEngine.Random.Range(0, currWeaponSounds.shootSounds.Length)];
                        _audioSource.loop = true;
                        _audioSource.Play();
                        _isLoopedShootSound = true;	
                    }
                }
            }

            int successHits = 0;

            for (int i = 0, n = _currWeaponSettings.bulletsPerShot; i < n; i++)
            {
                Transform sampleBullet = MonoSingleton<BulletsPool>.instance.GetPlayerBullet();

                if (_zoomMode)
                {
                    sampleBullet.position = _weaponry.CurrWeaponBulletSourceZoom ? _weaponry.CurrWeaponBulletSourceZoom.transform.position : _weaponry.CurrWeaponBulletSource.transform.position;
                }
                else
                {
                    sampleBullet.position = _weaponry.CurrWeaponBulletSource.transform.position;
                }
                
                // Spread grows as recoil moves accuracy from accuracyMin towards accuracyMax. With
                // the lerp at 80 and weapon Accuracy 1, the first pellet jitters up to 0.0005 × 20
                // = 0.01 per axis, and later pellets up to 0.0007 × 20 + 0.03 = 0.044.
                if (i > 0)
                {
                    var acc = 0.0007f * (100 - Mathf.Lerp(CurrentWeapon.recoilParameters.accuracyMin, CurrentWeapon.recoilParameters.accuracyMax, _cameraRecoil.Recoil)) * _currWeaponAccuracy + 0.03f;

                    hitRay = new UnityEngine.Ray(playerCamera.transform.position, playerCamera.transform.forward + 
                                                                                  new Vector3(UnityEngine.Random.Range(-acc, acc), 
                                                                                              UnityEngine.Random.Range(-acc, acc), 
                                                                                              UnityEngine.Random.Range(-acc, acc)));
                }
                else
                {
                    var acc = 0.0005f * (100 - Mathf.Lerp(CurrentWeapon.recoilParameters.accuracyMin, CurrentWeapon.recoilParameters.accuracyMax, _cameraRecoil.Recoil)) * _currWeaponAccuracy;
                    hitRay = new UnityEngine.Ray(playerCamera.transform.position, playerCamera.transform.forward + new Vector3(UnityEngine.Random.Range(-acc, acc), UnityEngine.Random.Range(-acc, acc), UnityEngine.Random.Range(-acc, acc)));
                }

                // The last argument drops by 1 per pellet: 0.5 for the first pellet, -0.5 for the
                // second.
                var hitThing = _projectileEmitter.Emit(sampleBullet, hitRay, CurrentDamage, out hitPosition, 0.5f - i);
                
                if (hitThing != null)
                {
                    _lastBulletsHitPosition.Add(hitPosition);
                    _lastBullets.Add(sampleBullet.gameObject);

                    pointer = null;
                    enemy = null;

                    pointer = hitThing.GetComponent<EnemyPointer>();

                    if (pointer != null)
                    {
                        enemy = pointer.enemyPointer;
                        successHits ++;
                    }

                    // The Equals(null) check also catches an Enemy whose Unity object has been
                    // destroyed. A living enemy's entry moves to index 0 of both lists, enemyDie
                    // fires when its future HP is gone, and the loop stops, so the remaining
                    // pellets are not fired.
                    if (enemy != null && !enemy.Equals(null) && enemy.alive)
                    {
                        var newLastHits = new Vector3(_lastBulletsHitPosition[0].x, _lastBulletsHitPosition[0].y, _lastBulletsHitPosition[0].z);

                        _lastBulletsHitPosition[0] = _lastBulletsHitPosition[_lastBulletsHitPosition.size - 1];
                        _lastBulletsHitPosition[_lastBulletsHitPosition.size - 1] = newLastHits;

                        var newLastBullets = _lastBullets[0];

                        _lastBullets[0] = _lastBullets[LastBullets.size - 1];
                        _lastBullets[_lastBullets.size - 1] = newLastBullets;

                        if (enemy.futureHp <= 0)
                        {
                            Evt<Enemy, float>.Dispatch("enemyDie", enemy, Vector3.Distance(enemy.transform.position, transform.position));
                        }
                        
                        break;
                    }
                    else
                    {
                        // Other hits are counted by tag: enemy projectiles are reported destroyed,
                        // exploding objects raise both the plain and the Transform
                        // ExplodingObjectHit events, and target boards score.
                        hitObjectTag = hitThing.tag;
                    
                        if (hitObjectTag == "Grenade" || hitObjectTag == "RpgMissle")
                        {
                            Evt<GameObject>.Dispatch("PlayerWeapon.projectileDestroyed", hitThing);
                            
                            successHits ++;
                        }
                        else if (hitObjectTag == "Exploding Object")
                        {
                            Evt.Dispatch("PlayerWeapon.ExplodingObjectHit");
                            successHits ++;
                            
                            Evt<Transform>.Dispatch("PlayerWeapon.ExplodingObjectHit", hitThing.transform);
                        }
                        else if (hitObjectTag == "TargetMetalBoard")
                        {
                            _scoreManager.TargetBoardHit();
                            successHits ++;
                        }
                        else
                        {
                    
                        }
                    }
                }


                // Sent for every pellet fired, hit or not, with the hitPosition that Emit wrote.
                Evt<UnityEngine.Ray, Vector3, GameObject>.Dispatch("PlayerWeapon.ShotFired", hitRay, hitPosition, hitThing);
            }



            // Shooting_singleShot stays set until the shoot animation's length has passed, and
            // StopShootingAnimation then clears it. Reloads requested meanwhile are queued.
            CancelStopShootingAnimation();
            SetState(State.Shooting_singleShot);
            SetAnimation(WeaponAnim.startShoot, _zoomMode, -1, 0.033f);

            if (_isCurrentWeaponSpecial)
            {
                _weaponry.CurrWeaponScpecialController.OnShoot();
            }

            _shotFinishDelayedCall = Delayed.Call(_animationController.GetCurrentLength(), StopShootingAnimation, gameObject);

            // A shot counts as a miss when no pellet hit an enemy, a projectile, an exploding
            // object or a target board.
            if (successHits == 0)
            {
                Evt.Dispatch("PlayerWeapon.ShotMissed");
            }
            
            CheckForReloading();
        }
        else
        {
            // A shot that finds the clip empty or shooting off waits the shot delay as well, so a
            // held trigger does not fail and play the echo on every frame.
            _timeLeftToNextShot = _weaponry.CurrWeaponState.shootDelay;
            StopShootingSound();
            CheckForReloading();
        }
    }
    
    /// <summary>
    /// Acts only while the trigger flag is set, so repeated calls play the echo once.
    /// </summary>
    private void StopShooting()
    {
        if (IsState(State.Shooting))
        {
            StopShootingSound();
            
            if (_isCurrentWeaponSpecial)
            {
                _weaponry.CurrWeaponScpecialController.OnShootingStop();
            }
            ClearState(State.Shooting);
        }
    }

    /// <summary>
    /// Stops a looping shoot clip, then plays a random echo clip when the object is active and
    /// player sounds are on.
    /// </summary>
    private void StopShootingSound()
    {
        currWeaponSounds = _weaponry.CurrWeaponSounds;
        
        if (currWeaponSounds.shootSoundIsSingle == false)
        {
            _audioSource.Stop();
        
            _isLoopedShootSound = false;
        }
        
        if (currWeaponSounds.echoSounds.Length > 0 && gameObject.activeInHierarchy && _playerManager.PlayerSoundsEnabled)
        {
            _audioSource.PlayOneShot(currWeaponSounds.echoSounds[UnityEngine.Random.Range(0, currWeaponSounds.echoSounds.Length)]);
        }
    }

    /// <summary>
    /// An empty clip reloads automatically unless a mega clip is active.
    /// </summary>
    private void CheckForReloading()
    {
        if (_weaponry.CurrWeaponState.clipBulletsLeft <= 0 && _megaClipItem == null)
        {
            Reload();
        }
    }
    
    private void CancelReloadSound()
    {
        if (_reloadSoundDelayedCall != null)
        {
            _reloadSoundDelayedCall.Abort();
        }
        _reloadSoundDelayedCall = null;
    }

    /// <summary>
    /// Clears the single-shot flag and aborts the pending StopShootingAnimation call, so the next
    /// action owns the animation.
    /// </summary>
    private void CancelStopShootingAnimation()
    {
        ClearState(State.Shooting_singleShot);

        if (_shotFinishDelayedCall != null)
        {
            _shotFinishDelayedCall.Abort();
            _shotFinishDelayedCall = null;
        }
    }

    /// <summary>
    /// Called by the delayed call after a shot's animation. While the trigger is still held,
    /// SetIdle refuses because Shooting is set, so the weapon stays in the shoot pose.
    /// </summary>
    private void StopShootingAnimation()
    {
        ClearState(State.Shooting_singleShot);

        SetIdle(0.033f, -1, false);
        _shotFinishDelayedCall = null;
    }

    /// <summary>
    /// Flags combine: an item action runs with HidingWeapon or ShowingWeapon beside it, and
    /// Throwing_swing and the Slashing_stab flags mark its sub-steps. The same values serve as
    /// queued action identifiers.
    /// </summary>
    [Flags]
    public enum State
    {
        None = 0,
        Zooming = 1 << 1,
        Reloading = 1 << 2,
        Shooting = 1 << 4,
        Shooting_singleShot = 1 << 5,
        Switching = 1 << 6,
        Throwing = 1 << 7,
        Throwing_swing = 1 << 8,
        Injecting = 1 << 9,
        Slashing = 1 << 10,
        Slashing_stabStarted = 1 << 11,
        Slashing_stabStopped = 1 << 12,
        HidingWeapon = 1 << 13,
        ShowingWeapon = 1 << 14,
        Walking = 1 << 15,
        Idle = 1 << 16
    }
    
    /// <summary>
    /// True only when every bit of state is set.
    /// </summary>
    private bool IsState(State state)
    {
       	if ((_state & state) == state)
        {
            return true;
        }
        return false;
       
    }
    
    /// <summary>
    /// True when any bit of combinedStates is set; the int comparison works because the highest
    /// flag is bit 16.
    /// </summary>
    private bool IsAnyState(State combinedStates)
    {
    	if (((int)_state & (int)combinedStates) > 0)
    	{
    	    return true;
    	}
    	
    	return false;
    }
    
    /// <summary>
    /// True when any bit outside combinedStates is set; with Walking | Idle, any action flag makes
    /// it true.
    /// </summary>
    private bool IsAnyStateExcept(State combinedStates)
    {
    	if (((int)_state & ~(int)combinedStates) > 0)
    	{
    	    return true;
    	}
    	
    	return false;
    }
    
    private void SetState(State state)
    {   	
        _state |= state;
    }
    
    private void ClearState(State state)
    {
        _state = (State)((int)_state & ~(int)state);
    }
    
    /// <summary>
    /// Duplicates are ignored, so a repeated request keeps its original place in line.
    /// </summary>
    private void EnqueueAction(State action)
    {
        if (!_actionsQueue.Contains(action))
        {
            _actionsQueue.Insert(0, action);
        }
    }
    
    private void RemoveActionFromQueue(State action)
    {
        if (_actionsQueue.Contains(action))
        {
            _actionsQueue.Remove(action);
        }
    }
    
    /// <summary>
    /// Takes the oldest action off the queue and retries it through its public method. A refusal
    /// moves on to the next action, so one call can try several until one is accepted or the queue
    /// is empty. A queued Injecting with no stored item counts as accepted and is dropped.
    /// </summary>
    private void ExecuteEncueuedAction()
    {
        if (_actionsQueue.Count <= 0)
        {
            return;
        }
        
        var tmpIndex = _actionsQueue.Count - 1;
        var action = _actionsQueue[tmpIndex];
        
        _actionsQueue.RemoveAt(tmpIndex);
        
        if(IsState(action))
        {
            ExecuteEncueuedAction();
        }
        var result = true;
        switch (action)
        {
            case State.Reloading:
                result = Reload();
                break;
            case State.Switching:
                result = SwitchTo(_switchingToIndex);
                break;
            case State.Zooming:
                // Zooming toggles whatever the zoom mode is at the time the action runs.
                result = SetZoomMode(!_zoomMode);
                break;
            case State.Shooting:
                result = ShootStart();
                break;
            case State.Slashing:
                result = UseKnife();
                break;
            case State.Throwing:
                result = ThrowGrenade();
                break;
            case State.Injecting:
                if (_bulletTimeItem != null)
                {
                    result = UseAdrenaline(_bulletTimeItem);
                }
                break;
            case State.Walking:
                result = WalkWithWeapon();
                break;
            default:
                DDebug.LogError("Trying to execute action that is not handled. Action \"" + action + "\"", LogTags.defaultTag);
                break;
        }

        if (!result)
        {
            ExecuteEncueuedAction();
        }
        
    }
    
    /// <summary>
    /// Pairs with UnregisterEvents in OnDestroy; both must list the same names and handlers.
    /// </summary>
    private void RegisterEvents()
    {   	
    	EvtBase<EvtDelegate>.Register("PlayerWeapon.EnableShooting", EnableShooting);
		EvtBase<EvtDelegate>.Register("PlayerWeapon.DisableShooting", DisableShooting);
        EvtBase<EvtDelegate<bool>>.Register("PlayerWeapon.DeadlyWeaponsEnabled", DeadlyWeaponsEnabled);
        EvtBase<EvtDelegate>.Register("PlayerWeapon.MakeWeaponsAndHandVisible", MakeWeaponsAndHandVisible);
        EvtBase<EvtDelegate>.Register("PlayerWeapon.MakeWeaponsAndHandInvisible", MakeWeaponsAndHandInvisible);
        
            EvtBase<EvtDelegate<bool>>.Register("PlayerManager.PLAYER_SOUNDS_ENABLED", PlayerSoundsEnabled);

    }
    
    private void UnregisterEvents()
    {   	
    	EvtBase<EvtDelegate>.Unregister("PlayerWeapon.EnableShooting", EnableShooting);
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.DisableShooting", DisableShooting);
        EvtBase<EvtDelegate<bool>>.Unregister("PlayerWeapon.DeadlyWeaponsEnabled", DeadlyWeaponsEnabled);
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.MakeWeaponsAndHandVisible", MakeWeaponsAndHandVisible);
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.MakeWeaponsAndHandInvisible", MakeWeaponsAndHandInvisible);
        
        EvtBase<EvtDelegate<bool>>.Unregister("PlayerManager.PLAYER_SOUNDS_ENABLED", PlayerSoundsEnabled);
    }

    /// <summary>
    /// Runs only when the rig is hidden and the weapons are loaded; it shows the current weapon and
    /// the hands.
    /// </summary>
    private void MakeWeaponsAndHandVisible()
    {
        if (!_isMajorHidden || !_initialized)
        {
            return;
        }

        _weaponry.CurrWeaponGO.SetActive(true);

        MakeHandsVisible();

        _isMajorHidden = false;
    }

    /// <summary>
    /// The hand object is found once by name under playerBody and then cached.
    /// </summary>
    private void MakeHandsVisible()
    {
        if (_majorHands == null)
        {
            _majorHands = playerBody.FindGameObjectWithNameInChilds("hand");
        }

        _majorHands.SetActive(true);
    }

    /// <summary>
    /// Hiding the rig also drops a queued zoom toggle, along with turning off the weapon object and
    /// the hands.
    /// </summary>
    private void MakeWeaponsAndHandInvisible()
    {
        if (this.enabled && _initialized && this != null)
        {
            if (_isMajorHidden)
            {
                return;
            }
            
            RemoveActionFromQueue(State.Zooming);

            if (_weaponry != null && _weaponry.CurrWeaponGO != null)
            {
                _weaponry.CurrWeaponGO.SetActive(false);
            }

            MakeHandsInvisible();

            _isMajorHidden = true;
        }
    }

    private void MakeHandsInvisible()
    {
        if (_majorHands == null)
        {
            _majorHands = playerBody.FindGameObjectWithNameInChilds("hand");
        }

        _majorHands.SetActive(false);
    }

    private void EnableShooting()
    {
        _shootingEnabled = true;
    }
    
    private void DisableShooting()
    {
        _shootingEnabled = false;
    }
    
    private void DeadlyWeaponsEnabled(bool value)
    {
        _deadlyWeaponsEnabled = value;
    }

    /// <summary>
    /// Forwards the player-sound setting to the emitter; the sounds this class plays check
    /// PlayerSoundsEnabled on the player manager instead.
    /// </summary>
    private void PlayerSoundsEnabled(bool enabled)
    {
        _projectileEmitter.SoundsEnabled = enabled;
    }

    private enum WeaponAnim
    {
        idle,
        startShoot,
        reload,
        hideWeapon,
        showWeapon,
        throwGrenade,
        useAdrenaline,
        useKnife,
        walk
    }

    private void EditorInput()
    {
    }

    
    /// <summary>
    /// Loaded or found object for one gear item. isPrefab marks bundle assets that must be
    /// instantiated, and texture is the optional skin.
    /// </summary>
    internal class GearObjectData
    {
        public GameObject gameObject;
        public Texture2D texture;
        public bool isPrefab;
    }
}
