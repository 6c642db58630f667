/*
 * Runs one path-following enemy, hostage, ally or dog. Spawn sets its hit points, resets its
 * helmet, shield and animation state, and starts it along an EnemyPath. InitializeCommandsForward
 * clones each waypoint's command ahead of time and adds up their estimated durations. FixedUpdate
 * runs the current clone until it reports done, and then ProceedNextPoint starts the next one.
 * Pause and Resume nest through a counter that also holds back removal from the wave. Stroke kills
 * the enemy by running a die command, and Remove later destroys the command clones, sinks or
 * flattens the body and despawns it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using UnityHelpers;

using Action = UnityHelpers.Action;

public class Enemy : MonoBehaviour
{
    /// <summary>
    /// Shared by every Enemy. While true, the next persistent boss to spawn takes a fresh Hp value.
    /// Spawn clears it and ResetBossHp sets it again.
    /// </summary>
    private static bool resetBossHp = true;

    /// <summary>
    /// How many waypoints past the current one get their commands cloned and estimated in advance.
    /// With 100 and currentPoint 0, indices 0 to 100 are prepared, or fewer if the path is shorter.
    /// </summary>
    public static int SearchForShootingForwardNumber = 100;
    /// <summary>
    /// Used as the length of the sink or flatten tween, and added to the despawn delay in Remove.
    /// </summary>
    public static float DrownAfterDeathTime = 3f;

    /// <summary>
    /// Scales the mission's recommended weapon power into challenge-mode hit points. For example,
    /// power 10 with customBalanceHPMultiplier 1 gives 10 × 2 × 1 = 20 hp.
    /// </summary>
    private const float enemyHealthBaseMultiplier = 2;

    public float customBalanceHPMultiplier = 1f;
    /// <summary>
    /// When true, GetBalanceValue skips every balance table and returns the fallback value.
    /// </summary>
    public bool customBalance = false;
    public bool forceKillAnimation = false;
    public bool forceStopCurrentWave = false;

    public AnimationMix hit, shootingStrafe;
    public Type type;
    public bool isDog = false;
    public bool helmet;
    /// <summary>
    /// Copied from helmet in Start, so that Spawn can put back a helmet the enemy had at first even
    /// after it was knocked off.
    /// </summary>
    private bool hadHelmet;
    private Vector3 helmetPosition;
    private Quaternion helmetRotation;
    public GameObject helmetGO;
    public GameObject shieldGO;
    private Vector3 shieldPosition;
    private Quaternion shieldRotation;
    public Transform shieldParentTransform;
    public Rigidbody shieldRigidbody;
    public BoxCollider shieldBoxCollider;
    public float velocityWalk = 3;
    public float velocityRoll = 3.4f;
    public float velocityRun = 5.0f;
    public float velocityRunStrafe = 3f;
    public float rotationSpeed = 360f;
    public float killScore = 100f;
    public Vector3 centerOffset = new Vector3(0, 1f, 0);
    public string statsGroupName = "defaultEnemy";
    public string tool = string.Empty;
    public string kind = string.Empty;
    public float lastRotation = -1f;
    public bool removeBodyAfterDeath = true;
    public GameObject[] prefabsToAdd;
    public GameObject[] enemyPointerPrefabs;
    public float currentHp;
    [HideInInspector] public float futureHp;
    [HideInInspector] public bool futureHelmet;
    public bool boss;
    public bool persistentBossHp;
    public bool immortal;

    public TerroristSoundSet[] soundSets;
    private TerroristSoundSet chosenSoundSet;
    public HostageSoundSet hostageSoundSet;
    public DogSoundSet dogSoundSet;
    public BossSoundSet bossSoundSet;
    public GrenadeThrowerSoundSet grenadeThrowerSoundSet;
    private AudioSource audioSource;
    public BalanceEnemy balance;

    [HideInInspector] public bool rotatedFirstTime, rotatedFirstTimeInEstimations;

    private EnemyShooting enemyShooting;

    public GameObject shadow;
    public GameObject shadowInstance;
    public string customHealthBarName;
    public Vector3 shadowProjectorOffset = new Vector3(0, 2f, 0.3f);
    public Vector3 healthBarPositionOffset = new Vector3(0, 1.75f, 0);
    public List<int> occupyingQueueIndices = new List<int> ();
    public bool dontShowHealthBar;
    public bool immuneToBarrelDamage;
    public bool isOccupyingMeleeQueue;
    public float isLastEnemyKilled;
    public bool shieldReplacement;
    public float prefabScale = 1f;
    public GameObject prefabReference;

    private bool shootingStarted;

    [HideInInspector] public List<EnemyCommandCustom> commands = new List<EnemyCommandCustom> ();

    /// <summary>
    /// Backing field for alive. Writes should go through the property so that the death-time
    /// cleanup runs.
    /// </summary>
    [HideInInspector] public bool _alive = true;
    private List<Action> storedActions = new List<Action>();

    private EnemySwapPrefabs _swapPrefabs;
    /// <summary>
    /// Looks up the object named "Player container" on first use and caches its EnemySwapPrefabs
    /// component for later calls.
    /// </summary>
    private EnemySwapPrefabs SwapPrefabs
    {
        get
        {
            if ( _swapPrefabs == null)
            {
                _swapPrefabs = GameObject.Find( "Player container").GetComponent<EnemySwapPrefabs>();
            }
            return _swapPrefabs;
        }
    }

    public static void ResetBossHp()
    {
        resetBossHp = true;
    }

    public static float currentBossHp;

    /// <summary>
    /// Resolution order: customBalance returns def. Grenade or bazooka throwers use the challenge
    /// thrower table if there is one. Otherwise the challenge enemy table is used if set. Otherwise
    /// the per-enemy balance asset is used, unless it is missing or this is a boss. A thrower with
    /// no thrower table therefore falls through to the enemy table.
    /// </summary>
    private float GetBalanceValue(string prop, float def)
    {
        if (customBalance)
            return def;

        if (enemyShooting != null)
        {
            if (enemyShooting.bazookaThrower || enemyShooting.grenadeThrower)
            {
                if (ChallengeBalance.instance.balanceThrower != null)
                    return ChallengeBalance.instance.balanceThrower.Get(prop, def);
            }
        }
        if (ChallengeBalance.instance.balanceEnemy != null)
            return ChallengeBalance.instance.balanceEnemy.Get(prop, def);
        return balance == null || boss ? def : balance.Get(prop, def);
    }

    /// <summary>
    /// The fallback comes from GetValue with the same key, and the speed keys below match the
    /// public speed fields. So inspector values are the defaults whenever no table supplies the
    /// property.
    /// </summary>
    private float Get(string prop)
    {
        return GetBalanceValue(prop, this.GetValue<float>(prop));
    }

    public float VelocityWalk
    {
        get
        {
            return Get("velocityWalk");
        }
    }

    public float VelocityRoll
    {
        get
        {
            return Get("velocityRoll");
        }
    }

    public float VelocityRun
    {
        get
        {
            return Get("velocityRun");
        }
    }

    public float VelocityRunStrafe
    {
        get
        {
            return Get("velocityRunStrafe");
        }
    }

    /// <summary>
    /// In challenge mode, hit points come only from the mission's recommended power, and the
    /// balance tables are ignored.
    /// </summary>
    public float Hp
    {
        get
        {
            if (ChallengeBalance.instance.IsInChallengeMode)
                return GetMissionHP();

            return Get("hp");
        }
    }

    public float GetMissionHP()
    {
        return ChallengeBalance.instance.currentMission.RecommendedWeaponPower * enemyHealthBaseMultiplier * customBalanceHPMultiplier;
    }


    /// <summary>
    /// Returns true for a destroyed object (Unity's overloaded bool check on this). Otherwise it is
    /// true only when the command on the path's last waypoint is named "Disappear". A missing path,
    /// an empty path or a null last command gives false, and a null last command also logs an
    /// error.
    /// </summary>
    public bool scheduledForDisappear
    {
        get
        {
            if (!this)
                return true;

            if (enemyPath != null && enemyPath._points != null) {
                int actID = enemyPath._points.Count - 1;
                if (actID >= 0) {
                    EnemyCommandCustom actAction = enemyPath._points [actID].command;
                    if (actAction == null) {
                        DDebug.LogError ("command is null");
                        return false;
                    }
                    return actAction.name.Equals ("Disappear");
                } else
                    return false;
            } else
                return false;
        }
    }

    public bool alive {
        // The cleanup runs only on the change from alive to dead. It unregisters shooting events,
        // aborts every stored action and empties the list, so a second false does nothing more.
        set {
            if (_alive && !value)
            {
                if (enemyShooting != null) 
                {
                    enemyShooting.UnregisterEvents ();
                }

                foreach (Action action in storedActions)
                {
                    action.Abort();
                }

                storedActions.Clear();
            }
            _alive = value;
        }
        get {
            return _alive;
        }
    }

    private GameObject _path;
    bool removeAfterResume = false;

    public EnemyPath enemyPath;
    public GameObject path
    {
        // A null value is ignored and the previous path stays. With shieldReplacement and a path
        // that contains the shield action, the path object is instantiated under the same parent
        // and the waypoints are swapped in the copy, so the original path object is not changed.
        set
        {
            if (value != null)
            {
                EnemyPath ep = value.GetComponent<EnemyPath>();
                if (shieldReplacement && ep.HasSpecificAction(SwapPrefabs.shieldActionToReplace))
                {
                    _path = Instantiate(value);
                    _path.transform.parent = value.transform.parent;
                    _path.transform.localPosition = value.transform.localPosition;
                    enemyPath = _path.GetComponent<EnemyPath>();
                    enemyPath.ChangeWaypoints(SwapPrefabs.shieldActionToReplace, SwapPrefabs.shieldActionAsReplacement);
                }
                else
                {
                    _path = value;
                    enemyPath = _path.GetComponent<EnemyPath>();
                }
            }
        }
        get
        {
            return _path;
        }
    }

    /// <summary>
    /// Nesting pause counter. FixedUpdate advances commands only while it is 0.
    /// </summary>
    private int pause = 0;

    /// <summary>
    /// Index into enemyPath.Points. Spawn sets it to -1 so that the first ProceedNextPoint lands on
    /// waypoint 0.
    /// </summary>
    private int currentPoint = 0;
    private EnemyWave _wave;
    public EnemyWave wave()
    {
        return _wave;
    }

    /// <summary>
    /// Relies on _wave, which is set only by Spawn.
    /// </summary>
    public void ForceStopCurrentWave()
    {
        this._wave.ForceStop();
    }

    /// <summary>
    /// Builds the attached objects once per instance. It adds the extra prefabs, hangs pointer
    /// prefabs on bones, shows or hides the helmet, records the shield's local pose for armored
    /// enemies, picks a sound set and sets up the damage modifier.
    /// </summary>
    private void Awake( )
    {
        foreach( GameObject thePrefab in prefabsToAdd)
        {
            AddPrefabTo( thePrefab, transform);
        }

        foreach( GameObject thePrefab in enemyPointerPrefabs)
        {
            // The bone name is read from the prefab's component before the copy exists. The
            // component is then fetched again on the copy, so the back-link to this enemy is set
            // on the instance and not on the prefab.
            EnemyPointer ep = thePrefab.GetComponent<EnemyPointer>();
            GameObject findObject = this.gameObject.FindGameObjectWithNameInChilds(ep.parentBoneName);
            GameObject origGO = AddPrefabTo( thePrefab, findObject.transform);
            ep = origGO.GetComponent<EnemyPointer>();
            ep.enemyPointer = this;
        }
        enemyShooting = GetComponent<EnemyShooting>();

        helmetGO = gameObject.FindGameObjectWithTagInChilds("Helmet");
        if (helmet)
        {
            if (helmetGO)
            {
                helmetGO.SetActive(true);
                futureHelmet = true;
            }
        }
        else if (helmetGO)
            helmetGO.SetActive(false);

        if (kind.Equals("armored"))
        {
            shieldGO = gameObject.FindGameObjectWithNameInChilds("shield");
            if (shieldGO != null)
            {
                shieldParentTransform = shieldGO.transform.parent;
                shieldPosition = shieldGO.transform.localPosition;
                shieldRotation = shieldGO.transform.localRotation;
            }
        }

        if (soundSets.Length > 0)
            chosenSoundSet = soundSets[UnityEngine.Random.Range(0, soundSets.Length)];

        audioSource = gameObject.AddComponent<AudioSource>();

        LoadShadowProjector();

        // If the player weapon is not ready yet, the modifier is computed when its initialized
        // event fires. OnDestroy unregisters this handler.
        if (MonoSingleton<PlayerManager>.instance.playerWeapon.Initialized)
            SetDamageModifier();
        else
            Evt.Register("PlayerWeapon.PlayerWeaponInitialized", SetDamageModifier);
    }

    public void LoadShadowProjector()
    {
        if (shadow != null)
        {
            shadowInstance = Instantiate(shadow);
            shadowInstance.transform.position = this.transform.position + shadowProjectorOffset;
            shadowInstance.transform.parent = this.transform;
        }
    }

    public AnimationStateController anim;

    void Start()
    {
        // Each enemy works on its own clones of these animation mixes. OnDestroy destroys only the
        // clones.
        hit = hit.Clone();
        hit.InitRuntime();
        if (shootingStrafe != null)
        {
            shootingStrafe = shootingStrafe.Clone();
            shootingStrafe.InitRuntime();
        }
        
        anim = GetComponent<AnimationStateController>();
        if (!anim)
            anim = GetComponentInChildren<AnimationStateController>();

        anim.statePosture = "stand";
        anim.stateMoving = "idle";
        anim.stateWeapon = tool;
        anim.stateKind = kind;

        hadHelmet = helmet;
        // The helmet's local pose is captured here because Spawn restores it on every respawn.
        if (helmet)
        {
            helmetPosition = helmetGO.transform.localPosition;
            helmetRotation = helmetGO.transform.localRotation;
        }               
    }

    private float _damageModifier = 1;
    /// <summary>
    /// Only a player who is weaker than the mission's recommended power changes the modifier. A
    /// zero or negative difference leaves it at 1.
    /// </summary>
    private void SetDamageModifier()
    {
        var mission = ChallengeBalance.instance.currentMission;

        if (ChallengeBalance.instance == null || mission == null)
        {
            DDebug.LogError("Damage modifier cannot be set because recommended power cannot be aquired. Enemy: " + this.ToString() +" scene: "+ SceneManager.GetActiveScene().name + " wave: " + _wave.name + " challengeBalanceInstance = " + ChallengeBalance.instance);
            return;
        }

        float difference = mission.RecommendedWeaponPower - MonoSingleton<PlayerManager>.instance.playerWeapon.BetterWeaponTotalPower;

        if(difference > 0)
            _damageModifier = GetDamageModifier(IncreaseMode.cubic, difference);
    }

    /// <summary>
    /// Normalizes the difference by maxDifference, raises it to the mode's exponent, maps it from
    /// fromValue to toValue and clamps the result. For example, cubic with difference 3 gives 0.5³
    /// = 0.125, then 3 × 0.125 + 1 = 1.375. A difference of 6 or more gives 4.
    /// </summary>
    private float GetDamageModifier(IncreaseMode increseMode, float difference, float maxDifference = 6, float fromValue = 1, float toValue = 4)
    {
        difference /= maxDifference;

        float result = (toValue - fromValue) * Mathf.Pow(difference, (float)increseMode) + fromValue;
        result = Mathf.Clamp(result, fromValue, toValue);
        return result;
    }

    /// <summary>
    /// Each member's value is used directly as the exponent in GetDamageModifier.
    /// </summary>
    private enum IncreaseMode
    {
        quad = 2,
        cubic = 3,
        quart = 4,
        quint = 5
    }

    public float DamageModifier
    {    
        get
        {           
            return _damageModifier;
        }
    }

    public enum BodyPart
    {
        body,
        head,
        limb
    }

    public enum Type
    {
        enemy,
        hostage,
        ally
    }

    void OnDestroy()
    {
        // Only cloned mixes are destroyed here, so shared assets stay untouched. ActionManager
        // actions that target this object are aborted as well.
        if (hit != null && hit.isClone)
        {
            hit.Destroy();
            hit = null;
        }
        if (shootingStrafe != null && shootingStrafe.isClone)
        {
            shootingStrafe.Destroy();
            shootingStrafe = null;
        }
        Evt.Unregister("PlayerWeapon.PlayerWeaponInitialized", SetDamageModifier);
        ActionManager.AbortTarget(gameObject);
    }

    /// <summary>
    /// Parents the instance to tr, then copies the prefab's local position, scale and rotation, so
    /// the instance keeps the prefab's pose relative to its new parent. A null prefab gives null.
    /// </summary>
    private GameObject AddPrefabTo( GameObject prefab, Transform tr)
    {
        if ( prefab)
        {
            GameObject theGo = Instantiate( prefab);
            theGo.transform.parent = tr;

            theGo.transform.localPosition = prefab.transform.localPosition;
            theGo.transform.localScale = prefab.transform.localScale;
            theGo.transform.localRotation = prefab.transform.localRotation;

            return theGo;
        }

        return null;
    }

    /// <summary>
    /// Runs the active command each physics step while not paused. As soon as the command reports
    /// done, the enemy moves to the next waypoint in the same step.
    /// </summary>
    void FixedUpdate( ) 
    {
        if (currentCommand != null && pause == 0)
        {
            currentCommand.FixedUpdate();
            if(currentCommand.isDone)
            {
                ProceedNextPoint();
            }
        }
    }

    public WayPoint GetNextPoint()
    {
        // At or after the last waypoint there is no next point, so null is returned.
        if (currentPoint + 1 < enemyPath.Points.Count)
            return enemyPath.Points[currentPoint + 1];
        
        return null;
    }

    /// <summary>
    /// Offset 0 means the current waypoint and 1 the next. An index at or beyond the point count
    /// gives null.
    /// </summary>
    public WayPoint GetCurrentPoint(int offset)
    {
        if(enemyPath == null)
        {
            DDebug.Log("EnemyPath");
        }
        if(enemyPath.Points == null)
        {
            DDebug.Log("Points");
        }
        if(currentPoint + offset < 0)
        {
            DDebug.Log("MINUS!");
        }

        if (currentPoint + offset < enemyPath.Points.Count)
            return enemyPath.Points[currentPoint + offset];
        
        return null;
    }

    [HideInInspector] public EnemyCommand currentCommand;
    /// <summary>
    /// Dispatches a spawn event that depends on type, then sets hit points. It makes the Rigidbody
    /// kinematic without gravity, so physics does not move the body while commands position it. It
    /// places the enemy on waypoint 0, restores the helmet and shield, resets animation and
    /// shooting bookkeeping, and starts the first command.
    /// </summary>
    public void Spawn(EnemyWave wave)
    {
        if (type == Type.hostage)
        {
            Evt.Dispatch("HostageSpawned");
            HostageHelpMeSound();
            ShootNotificationSetter hostageSetter = GetComponentInChildren<ShootNotificationSetter>();
            if (hostageSetter != null)
                Destroy(hostageSetter.gameObject);
        }
        else if (type == Type.ally)
        {
            EnemyHealthBarManager.AllyHealthBarManagerInstance.AssignHealthBar(this, true);
            Evt.Dispatch("HostageSpawned"); 
            HostageHelpMeSound();
            ShootNotificationSetter allySetter = GetComponentInChildren<ShootNotificationSetter>();
            if (allySetter != null)
                Destroy(allySetter.gameObject);
        }
        else if (isDog)
        {
            Evt.Dispatch("DogSpawned");
        }
        else
        {
            Evt.Dispatch("EnemySpawned");
            Evt<string>.Dispatch("GameAnalytics.MissionProgress", "enemy spawned: " + name);
        }
        

        // The first persistent boss after ResetBossHp takes Hp and stores it in currentBossHp.
        // Later persistent boss spawns reuse the stored value instead of a fresh one.
        if (boss && persistentBossHp)
        {
            if( resetBossHp)
            {
                resetBossHp = false;
                currentBossHp = futureHp = currentHp = Hp;
            }
            else
                futureHp = currentHp = currentBossHp;
        }
        else
        {
            futureHp = currentHp = Hp;
        }

        this.gameObject.SafeComponent<Rigidbody>().useGravity = false;
        this.gameObject.GetComponent<Rigidbody>().isKinematic = true;


        this._wave = wave;
        transform.localScale = new Vector3(prefabScale, prefabScale, prefabScale);
        transform.position = enemyPath.Points[0].Position;

        // Set to -1 so that the increment in ProceedNextPoint makes waypoint 0 the first command.
        currentPoint = -1;

        if (hadHelmet)
        {
            helmet = true;
            futureHelmet = true;
            helmetGO.SetActive(true);
            helmetGO.transform.localPosition = helmetPosition;
            helmetGO.transform.localRotation = helmetRotation;
        }

        GetShieldBack();

        this.alive = true;

        if(anim == null)
        {
            anim = GetComponent<AnimationStateController>();
        }
        if (anim == null)
        {
            anim = GetComponentInChildren<AnimationStateController>();
        }
        anim.statePosture = "stand";
        anim.stateMoving = "idle";
        anim.stateWeapon = tool;
        anim.stateKind = kind;

        currentCommand = null;

        // Clears the shooting timeline, so the start and stop times reported during estimation
        // begin again from zero for this run.
        shootingStarted = false;
        accumulatedDuration = 0f;
        lastStartShootingTime = 0f;
        lastStopShootingTime = 0f;

        ProceedNextPoint();
    }

    /// <summary>
    /// Puts the shield back under its recorded parent with its recorded local pose. It also
    /// destroys any Rigidbody or BoxCollider held in the shield fields and nulls them.
    /// </summary>
    public void GetShieldBack()
    {
        if (shieldGO != null)
        {
            shieldGO.transform.parent = shieldParentTransform;
            shieldGO.transform.localPosition = shieldPosition;
            shieldGO.transform.localRotation = shieldRotation;

            if (shieldRigidbody != null)
            {
                Destroy(shieldRigidbody);
                shieldRigidbody = null;
            }
            if (shieldBoxCollider != null)
            {
                Destroy(shieldBoxCollider);
                shieldBoxCollider = null;
            }
        }
    }

    float accumulatedDuration = 0f;
    /// <summary>
    /// Extends commands from its current length up to the look-ahead limit, so earlier clones are
    /// never rebuilt. A null waypoint command keeps a null slot, so commands[i] always matches
    /// Points[i]. The i - currentPoint argument is the waypoint's distance ahead of the enemy. Does
    /// nothing for a dead enemy.
    /// </summary>
    private void InitializeCommandsForward( )
    {
        if (!this.alive)
            return;

        int count = Mathf.Min(currentPoint + 1 + SearchForShootingForwardNumber, enemyPath.Points.Count);
        for (int i = commands.Count; i < count; i++)
        {
            EnemyCommandCustom origCommand = enemyPath.Points[i].command;

            if (origCommand != null)
            {
                var clone = (origCommand.Clone() as EnemyCommandCustom);
                commands.Add(clone);
                // Each estimate receives the running total, and that total keeps growing across
                // calls. It is not reset when the path is reset, only when the enemy spawns.
                accumulatedDuration += clone.EstimateDuration(this, i - currentPoint, accumulatedDuration);
            }
            else
            {
                DDebug.Log("Null command number " + i);
                commands.Add(null);
            }
        }

        int wpCount = enemyPath.Points.Count;
        // Once the look-ahead reaches the last waypoint, the whole path has been estimated, so an
        // unclosed shooting span can be settled. For example, on a 5-point path with currentPoint
        // 0, count is 5.
        if (count == wpCount)
        {
            CheckEndlessShooting();
        }
    }

    /// <summary>
    /// Steps back one waypoint, not going below 0. It rebuilds every clone from that point on,
    /// optionally putting a replacement command on the next waypoint of enemyPath itself. For
    /// example, currentPoint 3 becomes 2, slots 0 and 1 take commands[2], and slots 2 onward are
    /// removed and cloned again.
    /// </summary>
    public void ResetPath(EnemyCommandCustom currentCommandReplacement)
    {
        currentPoint = Mathf.Max(currentPoint - 1, 0);
        anim.stateMoving = "idle";

        for(int i=0; i < currentPoint; i++)
        {
            commands[i] = commands[currentPoint];
        }

        if(currentCommandReplacement != null)
        {
            int replacePointIndex = Mathf.Clamp(currentPoint + 1, 0, enemyPath.Points.Count-1);
            enemyPath.Points[replacePointIndex].command = currentCommandReplacement;
        }

        commands.RemoveRange(currentPoint, commands.Count - currentPoint);

        InitializeCommandsForward();
    }

    /// <summary>
    /// Pairs with ShootingStopFound, and a repeated start is logged and ignored. The gap since the
    /// last stop is reported as other activity. For example, a stop at 4 and a start at 7 give
    /// AddOtherActivities(3). A start at time 0 reports no gap.
    /// </summary>
    public void ShootingStartFound(float overallTime)
    {
        if (shootingStarted)
        {
            DDebug.LogWarning("Double shooting start found " + this.name + " at " + overallTime);
            return;
        }
            
        shootingStarted = true;

        if (!enemyShooting)
            return;        
        
        if (overallTime > 0.0f)
            enemyShooting.AddOtherActivities(overallTime - lastStopShootingTime);
        lastStartShootingTime = overallTime;
    }

    /// <summary>
    /// Reports the length of the closed shooting span. For example, a start at 7 and a stop at 9.5
    /// give AddShootingActions(2.5). A stop without a start is logged and ignored.
    /// </summary>
    public void ShootingStopFound(float overallTime)
    {
        if (!shootingStarted)
        {
            DDebug.LogWarning("Double shooting stop found " + this.name + " at " + overallTime);
            return;
        }

        shootingStarted = false;

        if ( !enemyShooting)
            return;

        enemyShooting.AddShootingActions(overallTime - lastStartShootingTime);
        lastStopShootingTime = overallTime;
    }

    /// <summary>
    /// A last start later than the last stop means a shooting span is still open at the end of the
    /// path. Unless the shooter is endless, that span is reported with -1 as its duration.
    /// </summary>
    private void CheckEndlessShooting()
    {
        if(enemyShooting)
        {
            if(!enemyShooting.endlessShooting)
            {
                if(lastStartShootingTime > lastStopShootingTime)
                    enemyShooting.AddShootingActions(-1f);
            }
        }
    }

    /// <summary>
    /// Advances only when there is no command or the current one is done. It calls itself again
    /// when a started command has a zero estimated duration or StartCommand cleared currentCommand,
    /// so several instant commands can run in one call. Past the last waypoint, currentCommand
    /// stays null and FixedUpdate stops advancing.
    /// </summary>
    private void ProceedNextPoint()
    {
        if(!alive)
            return;

        if (this.currentCommand == null || this.currentCommand.isDone)
        {
            this.currentCommand = null;
            
            currentPoint++;
            InitializeCommandsForward();

            if (currentPoint < enemyPath.Points.Count)
            {
                currentCommand = commands[ currentPoint];
                if (currentCommand != null)
                {
                    currentCommand.StartCommand(this);
                    if (this.currentCommand == null || this.currentCommand.EstimatedDuration() == 0.0f )
                    {
                        ProceedNextPoint();
                    }
                }
            }
        }
    }

    LTDescr powerupWaitTweenId;
    [System.NonSerialized] public bool isStrafeing;

    private float lastStartShootingTime;
    private float lastStopShootingTime;

    /// <summary>
    /// Stored actions are aborted when the alive property turns false. Use RemoveAction for actions
    /// that finish on their own.
    /// </summary>
    public void StoreAction(Action action)
    {
        storedActions.Add(action);
    }

    public void RemoveAction(Action action)
    {
        storedActions.Remove(action);
    }

    /// <summary>
    /// While the enemy is paused, leaving the wave is held back until Resume brings the counter
    /// back to 0. For example, destroyDelay 2 despawns at max(2, 5) + 3 = 8 seconds, which is 3
    /// seconds after drowning starts.
    /// </summary>
    public void Remove(float destroyDelay = 0)
    {
        
        if (this._wave)
        {
            if (this.pause > 0)
            {
                this.removeAfterResume = true;
            }
            else
                this.RemoveFromWave();
        }

        // Drowning starts 5 seconds after removal. Despawning happens DrownAfterDeathTime after
        // the later of destroyDelay and that start.
        Delayed.Call(5.0f,
            delegate {
                this.StartDrowning();
            }, gameObject);

        // All command clones, and the current command, are destroyed and the list is cleared, so
        // the next Spawn builds commands from scratch.
        foreach (EnemyCommandCustom c in commands)
        {
            if (c)
                c.Destroy();
        }

        commands.Clear();

        if (currentCommand)
            currentCommand.Destroy();
        currentCommand = null;

        LeanTween.cancel(this.gameObject);
        Delayed.Call(Mathf.Max(destroyDelay, 5.0f) + DrownAfterDeathTime,
            delegate
            {
                if (this != null && this.gameObject != null)
                {
                    LeanTween.cancel(this.gameObject);
                    this.gameObject.DespawnEnemy();
                }
            });
    }

    /// <summary>
    /// An enemy near ground level (y below 0.1) sinks 0.5 units. Otherwise its Y scale shrinks to
    /// 0. Both take DrownAfterDeathTime.
    /// </summary>
    void StartDrowning()
    {
        if(transform.position.y < 0.1f)
            LeanTween.moveLocalY( this.gameObject, transform.localPosition.y - 0.5f, DrownAfterDeathTime);
        else
            LeanTween.scaleY( this.gameObject, 0f, DrownAfterDeathTime);
    }

    /// <summary>
    /// Hp is recomputed on each call from balance or mission data. For example, 30 current out of
    /// 120 gives 0.25.
    /// </summary>
    public float GetHpPercentage()
    {
        return currentHp / Hp;
    }

    //**** SOUNDS ****

    public void BeingHitSound()
    {
        // Only this sound checks its asset for null, so a sound set with no hit sound stays
        // silent.
        if(chosenSoundSet)
        {
            SoundAsset sound = chosenSoundSet.getBeingHitSound();
            if (sound != null)
                audioSource.PlayOneShot(sound.clip, sound.volume);
        }
    }

    /// <summary>
    /// Each assigned sound set plays its own death sound, so an enemy that has several sets plays
    /// several clips at once.
    /// </summary>
    public void DeathSound()
    {
        if(chosenSoundSet)
        {
            SoundAsset sound = chosenSoundSet.getDeathSound();
            audioSource.PlayOneShot(sound.clip, sound.volume);
        }

        if(hostageSoundSet)
        {
            SoundAsset sound = hostageSoundSet.getHostageExtraKillSound();
            audioSource.PlayOneShot(sound.clip, sound.volume);
        }

        if(dogSoundSet)
        {
            SoundAsset sound = dogSoundSet.getDeathSound();
            audioSource.PlayOneShot(sound.clip, sound.volume);
        }        
    }

    private void HostageHelpMeSound( )
    {
        if(hostageSoundSet)
        {
            SoundAsset sound = hostageSoundSet.getHelpMeSound();
            audioSource.PlayOneShot(sound.clip, sound.volume);
        }
    }

    public SoundAsset GetHostageThankYouAsset()
    {
        if(hostageSoundSet)
        {
            return hostageSoundSet.getThankYouSound();
        }
        return null;
    }

    public void PlaySoundAsset( SoundAsset asset)
    {
        if(asset)
        {
            audioSource.PlayOneShot(asset.clip, asset.volume);
        }
    }

    public void BossIntroSound()
    {
        if(bossSoundSet)
        {
            SoundAsset sound = bossSoundSet.getIntroSound();
            audioSource.PlayOneShot(sound.clip, sound.volume);
        }
    }

    public void BossTauntSound()
    {
        if(bossSoundSet)
        {
            SoundAsset sound = bossSoundSet.getTauntSound();
            if(sound)
            {
                audioSource.PlayOneShot(sound.clip, sound.volume);
            }
        }
    }

    public void GrenadeThrowSound()
    {
        if(grenadeThrowerSoundSet)
        {
            SoundAsset sound = grenadeThrowerSoundSet.getGrenadeThrowSound();
            if(sound)
            {
                audioSource.PlayOneShot(sound.clip, sound.volume);
            }
        }
    }

    public void BazookaLaunchSound()
    {
        if(grenadeThrowerSoundSet)
        {
            SoundAsset sound = grenadeThrowerSoundSet.getBazookaLaunchSound();
            if(sound)
            {
                audioSource.PlayOneShot(sound.clip, sound.volume);
            }
        }
    }

    /// <summary>
    /// Only the first of several nested pauses pauses the animation.
    /// </summary>
    public void Pause()
    {
        pause++;
        if (pause == 1 && anim != null)
            anim.Pause();
    }

    /// <summary>
    /// The animation resumes, and any held-back wave removal runs, only when the last pause is
    /// released.
    /// </summary>
    public void Resume()
    {
        pause--;

        if (pause == 0)
        {
            if (anim != null)
                anim.Resume();
            if (this.removeAfterResume)
            {
                this.removeAfterResume = false;
                this.RemoveFromWave();
            }
        }
    }

    public bool IsPaused
    {
        get
        {
            return pause > 0;
        }
    }

    private void RemoveFromWave()
    {
        _wave.RemoveEnemyFromPath(enemyPath);
    }

    public void CalculateNewShootingTimeAfterBeingHit()
    {
        if(this != null && enemyShooting != null)
        {
            enemyShooting.MissNearbyHitAction();
        }
    }

    /// <summary>
    /// Kills the enemy. It drops the current command and aborts ActionManager actions on this
    /// object, then starts a new die command marked as a clone, the same as path command copies.
    /// Setting alive to false then aborts the stored actions.
    /// </summary>
    public void Stroke()
    {
        currentCommand = null;
        ActionManager.AbortTarget(this.gameObject);

        currentCommand = ScriptableObject.CreateInstance<EnemyCommandDie>();
        currentCommand.isClone = true;
        currentCommand.StartCommand(this);

        alive = false;
        if (removeBodyAfterDeath)
        {
            float delay;
            // Survival and weapon-trial missions leave bodies for a random 3 to 5 seconds, and
            // other missions for 1 second. The callback checks that the object still exists before
            // calling Remove.
            if (ChallengeBalance.instance.currentMission.IsSurvivalOrWeaponTrial)
            {
                delay = UnityEngine.Random.Range(3f, 5f);
            }
            else
                delay = 1;

           
            new Sequence(new DelayTime(delay),
                            new Call(() =>
                            {
                                if (this != null)
                                    Remove();
                            })).Start(gameObject);

            // The wave is force-stopped only when the body is set to be removed.
            if (forceStopCurrentWave)
                ForceStopCurrentWave();
        }

        // Reports the kill together with the player's current weapon, and both flags are false.
        Evt<WeaponItem, Enemy, bool, bool>.Dispatch("TaskKillEvent", MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon, this, false, false);
    }

    /// <summary>
    /// The three Falling methods have empty bodies, so calling them has no effect.
    /// </summary>
    public void FallingStart()
    {

    }

    public void FallingEnd()
    {

    }

    public void FallingMiddle()
    {

    }
}
