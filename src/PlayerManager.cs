/*
 * Drives one mission scene from load to result. Start resets the time scale, gives PlayerWeapon
 * its weapons, picks the level and starting point, and one frame later opens a briefing. The
 * briefing's play button calls GoButtonClicked, and from then on Update polls the camera's
 * navigation and the running waves, advancing _reachedPointIndex through OnPointReached,
 * MoveToPoint and ContinueFromReachedPoint until _pathFinished leads to FinishPath. The mission
 * ends at most once, guarded by _missionEnded: either through PlayerFinishedChallenge, which shows
 * a delayed result popup, or through MissionFailed, which shows a delayed failed screen. Pause and
 * enemy holds are counters, so each Pause or PauseEnemies needs a matching Resume or
 * ResumeEnemies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// The in-mission hub. It places the player at the mission's checkpoint, walks the player along
/// the level's PlayerPath point by point, starts each point's enemy wave and waits for it, and ends
/// the mission: with the success popup when the path or the main task is done, with the failed
/// screen when the player dies, kills a hostage or an enemy command fails the mission. It also owns
/// pause and resume, the slow-motion boost and the walking sounds.
/// Pausing does not freeze the clock: TimeScaleController keeps the scale at 1 while paused, and
/// the game's moving parts check <see cref="paused"/>; enemies, their spawns and the score are
/// paused through their own Pause/Resume.
/// </summary>
public class PlayerManager : MonoSingleton<PlayerManager>
{
    /// <summary>
    /// Names of the events this manager dispatches. The trailing comment on each gives the Evt type
    /// arguments it is sent with.
    /// </summary>
    private struct Events
    {
        /// <summary>
        /// Sent with true only when the first nested Pause takes effect, and with false only when
        /// the last Resume lifts it.
        /// </summary>
        public const string MISSION_PAUSED = "PlayerManager.MISSION_PAUSED";               // Evt<bool>
        /// <summary>
        /// Sent on every assignment to PlayerSoundsEnabled, even when the value does not change.
        /// </summary>
        public const string PLAYER_SOUNDS_ENABLED = "PlayerManager.PLAYER_SOUNDS_ENABLED"; // Evt<bool>
        /// <summary>
        /// Dispatched from GoButtonClicked after the HUD is shown and before the player is placed
        /// with the start point's settings.
        /// </summary>
        public const string CHALLENGE_STARTED = "ChallengeStarted";                        // Evt
        /// <summary>
        /// Goes out at most once per manager, through SendChallengeFinished.
        /// </summary>
        public const string CHALLENGE_FINISHED = "ChallengeFinished";                      // Evt
        public const string CHALLENGE_PAUSED = "ChallengePaused";                          // Evt
        public const string CHALLENGE_RESUMED = "ChallengeResumed";                        // Evt
        /// <summary>
        /// GAME_EXIT and GAME_RESUME come from OnApplicationPause when the app leaves and regains
        /// the foreground.
        /// </summary>
        public const string GAME_EXIT = "GameExit";                                        // Evt
        public const string GAME_RESUME = "GameResume";                                    // Evt
        /// <summary>
        /// Sent once for each wave that UpdateWaves finds done. A wave whose reference has become
        /// null is dropped without this event.
        /// </summary>
        public const string END_WAVE = "EndWaveEvent";                                     // Evt
        /// <summary>
        /// Sent only from MissionFailed, and only when a current mission exists.
        /// </summary>
        public const string MISSION_FAILED = "GameAnalytics.MissionFailed";                // Evt<ChallengeMission, string, float, float, float>
    }

    /// <summary>Checkpoint name that ends the player's path.</summary>
    private const string FINISH_CHECKPOINT = "finish";

    #region Scene references

    /// <summary>The player object: camera controller, weapon and health live on it.</summary>
    public GameObject CameraControllerOwner;

    /// <summary>
    /// When this is left empty, the playerWeapon getter fills it from the player object on first
    /// use.
    /// </summary>
    [SerializeField]
    private PlayerWeapon _playerWeapon;

    [SerializeField]
    private PlayerHealth _playerHealth;

    /// <summary>
    /// Plays the one-shot wave-start sounds. Init takes this object's own AudioSource when the
    /// field is empty, and adds one if none exists.
    /// </summary>
    public AudioSource audioSource;

    /// <summary>Used when the loaded challenge has no global balance of its own.</summary>
    public BalanceGlobal balance;

    /// <summary>Objects holding a PlayerPath, one per level of the scene; found in the scene when empty.</summary>
    public List<GameObject> levels = new List<GameObject>();

    /// <summary>Shown (activated) when the mission fails.</summary>
    public MissionFailedScreen missionFailedScreen;

    /// <summary>
    /// Seconds before the failed screen appears. PlayerDown also uses it as the delay before the
    /// result of a survival or weapon-trial run.
    /// </summary>
    public float missionFailedScreenDelay = 1.5f;

    /// <summary>Briefings that start the mission with GoButtonClicked (the story one for missions with useStoryBriefing); the popup briefing is used when neither fits.</summary>
    public GameObject storyBriefing;
    public GameObject weaponTrialBriefing;
    /// <summary>
    /// Only consulted when neither scene briefing applies. It lets the InGameBriefing popup be
    /// switched off.
    /// </summary>
    public bool showBriefingPopup = true;

    /// <summary>Clips of the kill-cam music sources made for the AmbientSoundManager beside this manager.</summary>
    public AudioClip standardKillAnimMusic;
    /// <summary>
    /// Given only to the epic kill-cam source that Init creates. A source the scene already
    /// assigned keeps its own clip.
    /// </summary>
    public AudioClip epicKillAnimMusic;

    #endregion

    #region State read by other scripts

    /// <summary>
    /// Set by other scripts. While dontPauseSlowMotionOnCutscenes is false, UpdateSlowMotion turns
    /// the slow-motion scale off and stops its countdown for as long as this flag stays true.
    /// </summary>
    public bool boostsArePaused;
    public bool dontPauseSlowMotionOnCutscenes;

    /// <summary>
    /// True from the first counted Pause until the matching last Resume.
    /// </summary>
    public bool paused { get; private set; }
    /// <summary>
    /// True from ApplyBulletTime until CancelSlowMotion. This includes time spent suspended or
    /// paused.
    /// </summary>
    public bool slowMotionIsApplied { get; private set; }

    #endregion

    /// <summary>
    /// A cache only: it is refilled from the player object whenever it is null.
    /// </summary>
    private CameraController _cameraController;
    private AmbientSoundManager _ambientSound;
    private AudioSource _walkSource;
    /// <summary>
    /// Lets WalkingFinished stop the walk source only if PlayWalkSound started it.
    /// </summary>
    private bool _walkSoundPlaying;
    private bool _playerSoundsEnabled = true;
    /// <summary>
    /// Makes repeated Init calls do nothing, so the ForceFinishEnemyWave listener and the ambient
    /// sources are set up once.
    /// </summary>
    private bool _initialized;

    // pause
    private int _pauseCount;
    /// <summary>
    /// Tracks whether the pause menu is open, so that repeated EnterPauseMenu or LeavePauseMenu
    /// calls do nothing.
    /// </summary>
    private bool _pauseMenuShown;
    private bool _pauseMenuLockedCamera;
    /// <summary>
    /// Records whether entering the menu actually hid the HUD or locked the camera. Leaving the
    /// menu then undoes only what was done, and a HUD that was already hidden stays hidden.
    /// </summary>
    private bool _hudHiddenByPause;
    /// <summary>
    /// Count of PauseEnemies calls not yet matched by ResumeEnemies. A wave that starts or finishes
    /// while this is above zero is paused or resumed this many times, so its own hold count matches
    /// the others.
    /// </summary>
    private int _enemiesPauseCount;

    // slow motion
    private BulletTimeItem _slowMotionItem;
    private float _slowMotionDuration;
    /// <summary>
    /// Both values are in real seconds, because the countdown uses unscaled time.
    /// </summary>
    private float _slowMotionElapsed;

    // path and waves
    private List<PlayerPoint> _points;
    /// <summary>
    /// Stays at -1 until PrepareLevel sets the starting point. After that it is the index of the
    /// last point whose arrival was handled.
    /// </summary>
    private int _reachedPointIndex = -1;
    /// <summary>
    /// The point currently being walked to. Update passes it to OnPointReached once the camera
    /// stops navigating.
    /// </summary>
    private int _targetPointIndex = -1;
    /// <summary>
    /// These three flags are checked in this order by Update, and at most one of them is acted on
    /// in a frame.
    /// </summary>
    private bool _walking;
    private bool _waitingAtPoint;
    private bool _pathFinished;
    /// <summary>
    /// Waves that have started and are not yet done. A point's wave may still be in this list while
    /// the player walks on.
    /// </summary>
    private readonly List<EnemyWave> _activeWaves = new List<EnemyWave>();
    /// <summary>
    /// Built lazily by FindPathWithName.
    /// </summary>
    private Dictionary<string, EnemyPath> _pathsByName;

    // mission
    private bool _levelPrepared;
    private bool _missionStarted;
    private bool _missionEnded;
    /// <summary>
    /// Keeps CHALLENGE_FINISHED from being sent twice, since both FinishPath and
    /// PlayerFinishedChallenge send it.
    /// </summary>
    private bool _challengeFinishedSent;

    #region Properties

    public PlayerWeapon playerWeapon
    {
        get
        {
            // The lookup runs only while the field is null, so a value given through the setter or
            // the inspector wins.
            if (_playerWeapon == null && PlayerObject != null)
            {
                _playerWeapon = PlayerObject.GetComponent<PlayerWeapon>();
            }
            return _playerWeapon;
        }
        set { _playerWeapon = value; }
    }

    public PlayerHealth playerHealth
    {
        get
        {
            if (_playerHealth == null && PlayerObject != null)
            {
                _playerHealth = PlayerObject.GetComponent<PlayerHealth>();
            }
            return _playerHealth;
        }
        set { _playerHealth = value; }
    }

    /// <summary>The controller is added at run time by CameraControllerInitializer, so it is looked up on use.</summary>
    public CameraController cameraController
    {
        get
        {
            if (_cameraController == null && PlayerObject != null)
            {
                _cameraController = PlayerObject.GetComponent<CameraController>();
            }
            return _cameraController;
        }
    }

    private GameObject PlayerObject
    {
        get
        {
            // Falls back to the "Player" tag and stores the result, so later reads skip the
            // search. If nothing is found, this returns null and searches again on the next read.
            if (CameraControllerOwner == null)
            {
                CameraControllerOwner = GameObject.FindGameObjectWithTag("Player");
            }
            return CameraControllerOwner;
        }
    }

    public bool PlayerSoundsEnabled
    {
        get { return _playerSoundsEnabled; }
        set
        {
            _playerSoundsEnabled = value;
            // Disabling the sounds stops a running footstep loop right away. Enabling them does
            // not restart it; the next PlayWalkSound does.
            if (!value)
            {
                WalkingFinished();
            }
            Evt<bool>.Dispatch(Events.PLAYER_SOUNDS_ENABLED, value);
        }
    }

    /// <summary>
    /// Enemies of the running waves still to be killed: enemy spawns not yet performed plus living
    /// enemies of type enemy, counted as EnemyWave.IsWaveDone does.
    /// </summary>
    public int EnemiesLeftInCurrentWave
    {
        get
        {
            // Example: a running wave has three enemy spawns. One is not yet spawned, one is
            // spawned and alive, and one is spawned and dead. The result is 2.
            int left = 0;
            foreach (EnemyWave wave in _activeWaves)
            {
                // A force-stopped wave counts nothing, even before UpdateWaves takes it out of
                // _activeWaves.
                if (wave == null || wave.ForceStopped || wave.spawns == null)
                {
                    continue;
                }
                foreach (Spawn spawn in wave.spawns)
                {
                    // Spawns of any other type, such as hostages, are never counted.
                    if (spawn.spawnType != SpawnType.Enemy && spawn.spawnType != SpawnType.SpawnSet)
                    {
                        continue;
                    }
                    // A spawn that has been spawned but whose enemy reference is null counts as
                    // killed.
                    if (!spawn.isSpawned || (spawn.enemy != null && spawn.enemy.type == Enemy.Type.enemy && spawn.enemy.alive))
                    {
                        left++;
                    }
                }
            }
            return left;
        }
    }

    /// <summary>True when no point after the one reached, up to the finish, starts another wave.</summary>
    public bool IsOnLastWave
    {
        get
        {
            // With no path at all, every wave counts as the last one.
            if (_points == null)
            {
                return true;
            }
            // Before any point is reached, the index is -1, and Max makes the search start at
            // point 1. Example: the player has reached point 1, point 2 is "finish" and point 3
            // has a wave. The loop stops at point 2, so the result is true.
            for (int i = Mathf.Max(_reachedPointIndex, 0) + 1; i < _points.Count; i++)
            {
                PlayerPoint point = _points[i];
                if (point == null)
                {
                    continue;
                }
                // The wave test runs before the finish test, so a wave placed on the finish point
                // itself still makes this false.
                if (point.enemyWave != null)
                {
                    return false;
                }
                if (point.checkpointName == FINISH_CHECKPOINT)
                {
                    break;
                }
            }
            return true;
        }
    }

    /// <summary>Stagger between a wave's spawns, from the global balance ("spawnTimeModifier", 0 by default).</summary>
    public float SpawnTimeModifier
    {
        get { return GetGlobalBalanceValue("spawnTimeModifier", 0f); }
    }

    private float MajorSpeedMultiplier
    {
        // Scales the walking speed toward every point not flagged nativeSpeed (1, no change, by
        // default).
        get { return GetGlobalBalanceValue("majorSpeedMultiplier", 1f); }
    }

    private static ChallengeMission CurrentMission
    {
        get
        {
            // With no ChallengeBalance in play there is no mission. Every caller then takes its
            // mission-less branch.
            if (!MonoSingleton<ChallengeBalance>.exists)
            {
                return null;
            }
            return MonoSingleton<ChallengeBalance>.instance.currentMission;
        }
    }

    #endregion

    #region Unity lifecycle

    public override void Init()
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        // A shooting range wave ends the enemy wave at the player's point when its boards are down.
        Evt.Register("ForceFinishEnemyWave", RemoveRunningWaves);

        // audioSource is created only when neither the inspector nor this object provides one.
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        // Only an AmbientSoundManager on this same object is set up. Without one, the ambient
        // calls later in this class are skipped.
        _ambientSound = GetComponent<AmbientSoundManager>();
        if (_ambientSound != null)
        {
            // The ambient manager's sources are set up here (those the scene did not give it), each
            // on its own object so its volume can be tweened on its own.
            AmbientSoundManager a = _ambientSound;
            // Music and ambient sources loop. The kill-cam and additions sources play once per
            // call.
            if (a.menuMusicSource == null) a.menuMusicSource = MakeSource("MenuMusic", true, null);
            if (a.gameMusicSource == null) a.gameMusicSource = MakeSource("GameMusic", true, null);
            if (a.standardKillAnimMusicSource == null) a.standardKillAnimMusicSource = MakeSource("KillAnimMusic", false, standardKillAnimMusic);
            if (a.epicKillAnimMusicSource == null) a.epicKillAnimMusicSource = MakeSource("EpicKillAnimMusic", false, epicKillAnimMusic);
            if (a.gameAmbientSource == null) a.gameAmbientSource = MakeSource("GameAmbient", true, null);
            if (a.additionsSource == null) a.additionsSource = MakeSource("AmbientAdditions", false, null);
        }
    }

    private AudioSource MakeSource(string name, bool loop, AudioClip clip)
    {
        // Each source is made a child of the manager, so it is destroyed with the manager. With
        // playOnAwake off, it stays silent until the ambient manager plays it.
        GameObject go = new GameObject(name);
        go.transform.parent = transform;
        AudioSource source = go.AddComponent<AudioSource>();
        source.loop = loop;
        source.playOnAwake = false;
        source.clip = clip;
        return source;
    }

    private void Start()
    {
        // Unity's time scale outlives scenes, so it is reset before anything in this mission
        // relies on it.
        TimeScaleController.ResetTimeScale();
        LoadEquippedWeapons();
        PrepareLevel();
        // A scene without a usable player path gets no briefing. Because of that, GoButtonClicked
        // is never called and Update stays idle.
        if (_levelPrepared)
        {
            StartCoroutine(AnnounceMissionLoaded());
        }
    }

    /// <summary>
    /// The player's two equipped weapons go to PlayerWeapon; a weapon-trial run gets its weapons
    /// from its briefing instead, and its HUD (whose weapon slots show the trial weapon) waits
    /// hidden until the briefing's PLAY has picked it and GoButtonClicked shows the HUD.
    /// </summary>
    private void LoadEquippedWeapons()
    {
        ChallengeMission mission = CurrentMission;
        // Only the HUD is hidden here. Showing it again is left to GoButtonClicked.
        if (mission != null && mission.missionType == ChallengeMission.Type.weaponTrial && UIManager.Instance != null)
        {
            UIManager.Instance.HideHUD();
        }
        if (playerWeapon == null || EquipmentManager.Instance == null
            || (mission != null && mission.missionType == ChallengeMission.Type.weaponTrial))
        {
            return;
        }
        // A weapon-trial run returns before this line, so its equipped weapons are not
        // overwritten.
        playerWeapon.SetEquippedWeapons(EquipmentManager.Instance.GetEquippedWeapons());
    }

    /// <summary>Waits one frame so every script of the scene has registered its listeners.</summary>
    private IEnumerator AnnounceMissionLoaded()
    {
        // Skipping one frame lets every object's Start run before the mission's events and the
        // briefing go out.
        yield return null;

        ChallengeMission mission = CurrentMission;
        if (mission != null && mission.missionScene != null)
        {
            mission.SendEvents();
        }
        // Runs even without a mission. In that case the story briefing or the popup is shown.
        ShowBriefing(mission);
    }

    private void Update()
    {
        // Runs before the early return, so the boost's suspension and end are handled even before
        // the mission starts. Its countdown is still held while paused.
        UpdateSlowMotion();

        if (!_missionStarted || _missionEnded || paused)
        {
            return;
        }

        // Waves are checked first, so a wave that ends this frame can release a waiting player in
        // the same frame.
        UpdateWaves();

        if (_walking)
        {
            CameraController controller = cameraController;
            // With no camera controller, the point counts as reached on the next frame.
            if (controller == null || !controller.currentlyNavigating)
            {
                _walking = false;
                OnPointReached(_targetPointIndex);
            }
        }
        else if (_waitingAtPoint && _activeWaves.Count == 0)
        {
            // Waiting lasts until every active wave is done, including waves started at earlier
            // points.
            _waitingAtPoint = false;
            ContinueFromReachedPoint();
        }
        else if (_pathFinished && _activeWaves.Count == 0 && !CameraAnimations.anyIsPlaying)
        {
            // The finish also waits for camera animations, so the success popup does not cut into
            // a running cutscene.
            _pathFinished = false;
            FinishPath();
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Evt.Dispatch(Events.GAME_EXIT);
            // Leaving the app during play brings the pause menu up on return.
            if (_missionStarted && !_missionEnded && !_pauseMenuShown)
            {
                // Only during a running mission. An open pause menu is not opened again.
                ShowPause();
            }
        }
        else
        {
            Evt.Dispatch(Events.GAME_RESUME);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Evt.Unregister("ForceFinishEnemyWave", RemoveRunningWaves);
        StopAllCoroutines();
        // Receives the same gameObject that the Delayed.Call calls below use as their owner.
        ActionManager.AbortTarget(gameObject);
        // Only the live singleton resets the time scale. A duplicate being destroyed leaves the
        // running mission's scale alone.
        if (self == this)
        {
            TimeScaleController.ResetTimeScale();
        }
    }

    #endregion

    #region Level, path and waves

    private void PrepareLevel()
    {
        if (levels == null)
        {
            levels = new List<GameObject>();
        }
        // Entries without a PlayerPath are dropped first. If none remain, the scene is searched
        // instead.
        levels.RemoveAll(level => level == null || level.GetComponent<PlayerPath>() == null);
        if (levels.Count == 0)
        {
            foreach (PlayerPath path in FindObjectsOfType<PlayerPath>())
            {
                levels.Add(path.gameObject);
            }
        }
        if (levels.Count == 0)
        {
            // Not a mission scene (or a scene without a player path): nothing to drive.
            return;
        }

        int levelIndex;
        int pointIndex;
        FindStartingPoint(out levelIndex, out pointIndex);

        // Only the chosen level's points are walked. Other levels serve the starting-point search
        // and the prespawn.
        _points = levels[levelIndex].GetComponent<PlayerPath>().PlayerPoints;
        if (_points.Count == 0)
        {
            // An empty path leaves _levelPrepared false, with _reachedPointIndex still -1.
            return;
        }
        _reachedPointIndex = pointIndex;
        _levelPrepared = true;

        MonoSingleton<EnemiesPool>.instance.PrespawnEnemies(levels, levelIndex, pointIndex);

        // Placed without the point's settings. GoButtonClicked places the player again with them
        // when the mission starts.
        PlacePlayerAt(_points[pointIndex], false);
    }

    /// <summary>
    /// The start is the point named after the mission's checkpoint; without one, the first point
    /// flagged as starting point of the starting path, else the first point.
    /// </summary>
    private void FindStartingPoint(out int levelIndex, out int pointIndex)
    {
        // A checkpoint saved in UserPreferences takes priority over the mission's own checkpoint
        // name.
        string checkpoint = UserPreferences.SelectedCheckpointName;
        ChallengeMission mission = CurrentMission;
        if (string.IsNullOrEmpty(checkpoint) && mission != null && mission.missionScene != null)
        {
            checkpoint = mission.CheckpointName;
        }

        if (!string.IsNullOrEmpty(checkpoint))
        {
            // Levels are searched in list order, and the first point with that name wins.
            for (int l = 0; l < levels.Count; l++)
            {
                List<PlayerPoint> points = levels[l].GetComponent<PlayerPath>().PlayerPoints;
                for (int p = 0; p < points.Count; p++)
                {
                    if (points[p] != null && points[p].checkpointName == checkpoint)
                    {
                        levelIndex = l;
                        pointIndex = p;
                        return;
                    }
                }
            }
        }

        // Reached when there is no checkpoint, or when no point carries its name. Example: if
        // level 2 is the first with startingPath and its point 4 is the first startingPoint, the
        // result is level 2, point 4. Without those flags, the result is level 0, point 0.
        levelIndex = 0;
        for (int l = 0; l < levels.Count; l++)
        {
            if (levels[l].GetComponent<PlayerPath>().startingPath)
            {
                levelIndex = l;
                break;
            }
        }

        pointIndex = 0;
        List<PlayerPoint> levelPoints = levels[levelIndex].GetComponent<PlayerPath>().PlayerPoints;
        for (int p = 0; p < levelPoints.Count; p++)
        {
            if (levelPoints[p] != null && levelPoints[p].startingPoint)
            {
                pointIndex = p;
                break;
            }
        }
    }

    private void PlacePlayerAt(PlayerPoint point, bool withPointSettings)
    {
        CameraController controller = cameraController;
        // The controller is used only once its weapon component exists. Otherwise the player's
        // transform is moved directly.
        if (controller != null && controller.playerWeaponComponent != null)
        {
            // The last argument is true for points where the player does not move on by itself.
            controller.NavigateToPointInstantly(point.Position, point.rotation,
                withPointSettings && point.rotationEnabled,
                withPointSettings && point.shootingEnabled,
                withPointSettings && point.reloadingEnabled,
                withPointSettings && !point.moveToNextPoint);
        }
        else if (PlayerObject != null)
        {
            PlayerObject.transform.position = point.Position;
            PlayerObject.transform.rotation = point.rotation;
        }
    }

    private void ShowBriefing(ChallengeMission mission)
    {
        // Priority: the weapon-trial briefing for weapon trials, then the story briefing (when
        // there is no mission or the mission asks for it), then the popup.
        if (mission != null && mission.missionType == ChallengeMission.Type.weaponTrial && weaponTrialBriefing != null)
        {
            weaponTrialBriefing.SetActive(true);
        }
        else if (storyBriefing != null && (mission == null || mission.useStoryBriefing))
        {
            storyBriefing.SetActive(true);
        }
        else if (showBriefingPopup && PopupLoader.Instance != null)
        {
            PopupLoader.Instance.GetPopup<InGameBriefing>(delegate (InGameBriefing briefing) { briefing.Show(); });
        }
    }

    private void OnPointReached(int index)
    {
        // Out-of-range indices are ignored. This covers a late navigation end after _points has
        // changed.
        if (_points == null || index < 0 || index >= _points.Count)
        {
            return;
        }
        _reachedPointIndex = index;
        PlayerPoint point = _points[index];

        if (point.removePreviousWave)
        {
            // Earlier waves are cleared before this point's own wave starts, so the new wave is
            // not stopped with them.
            RemoveRunningWaves();
        }

        if (!string.IsNullOrEmpty(point.checkpointName))
        {
            // Only points with a checkpoint name report progress.
            Evt<string>.Dispatch("GameAnalytics.MissionProgress", point.checkpointName);
        }

        if (point.enemyWave != null)
        {
            StartWave(point.enemyWave, point.waveStartSound);
        }

        // A finish point or the path's last point ends walking. FinishPath still waits in Update
        // until every active wave, including the one just started here, is done.
        if (point.checkpointName == FINISH_CHECKPOINT || index >= _points.Count - 1)
        {
            _pathFinished = true;
        }
        else if (point.moveToNextPoint && !point.waitForPreviousWave)
        {
            // The player walks on at once while this point's wave keeps running. Otherwise the
            // player waits here until all active waves are done.
            MoveToPoint(index + 1);
        }
        else
        {
            _waitingAtPoint = true;
        }
    }

    private void ContinueFromReachedPoint()
    {
        // The next index after the reached point, if any. Past the end, the path counts as
        // finished.
        if (_reachedPointIndex + 1 < _points.Count)
        {
            MoveToPoint(_reachedPointIndex + 1);
        }
        else
        {
            _pathFinished = true;
        }
    }

    private void MoveToPoint(int index)
    {
        PlayerPoint from = _points[_reachedPointIndex];
        PlayerPoint to = _points[index];
        _targetPointIndex = index;

        CameraController controller = cameraController;
        if (controller == null)
        {
            // Without a camera controller, the player jumps to the point. The direct
            // OnPointReached call then runs straight through any following points that move on by
            // themselves.
            PlacePlayerAt(to, true);
            OnPointReached(index);
            return;
        }

        // Example: velocityToNext 4 and majorSpeedMultiplier 1.5 give 6 units per second. A
        // distance of 12 then takes 2 seconds.
        float speed = from.velocityToNext * (to.nativeSpeed ? 1f : MajorSpeedMultiplier);
        // Measured from the camera's current position, not from the previous point's position.
        float distance = Vector3.Distance(controller.transform.position, to.Position);
        // A speed of zero or less falls back to the controller's default duration instead of
        // dividing by it.
        float duration = speed > 0f ? distance / speed : CameraController.defaultDuration;

        _walking = true;
        controller.NavigateToPoint(to.Position, to.rotation, duration, to.rotationEnabled, to.shootingEnabled,
            to.reloadingEnabled, !to.moveToNextPoint, false, to.ease, to.rotationEase);
    }

    private void StartWave(EnemyWave wave, bool withSound)
    {
        // A wave already running is not started or added a second time.
        if (_activeWaves.Contains(wave))
        {
            return;
        }
        // The wave is started before any held pause is applied to it.
        wave.Start();
        _activeWaves.Add(wave);
        // A wave started while enemies are held is held too, so it resumes with the others.
        for (int i = 0; i < _enemiesPauseCount; i++)
        {
            wave.Pause();
        }
        if (withSound)
        {
            PlaySoundAsset(WaveStartSound());
        }
    }

    /// <summary>Despawns whatever the running waves still have and stops them.</summary>
    private void RemoveRunningWaves()
    {
        // Iterates over a copy, because this method is also an event listener and the list may
        // change while it runs. The waves stay in _activeWaves until UpdateWaves finds them done.
        foreach (EnemyWave wave in _activeWaves.ToArray())
        {
            if (wave == null)
            {
                continue;
            }
            wave.RemoveAllLivingSpawns();
            wave.ForceStop();
        }
    }

    private void UpdateWaves()
    {
        // Iterates backwards, so RemoveAt does not skip the next wave.
        for (int i = _activeWaves.Count - 1; i >= 0; i--)
        {
            EnemyWave wave = _activeWaves[i];
            if (wave == null)
            {
                _activeWaves.RemoveAt(i);
                continue;
            }
            if (wave.IsWaveDone())
            {
                _activeWaves.RemoveAt(i);
                // Undoes the pauses this wave received from PauseEnemies, because ResumeEnemies
                // only reaches waves still in the list.
                for (int p = 0; p < _enemiesPauseCount; p++)
                {
                    wave.Resume();
                }
                Evt.Dispatch(Events.END_WAVE);
            }
        }
    }

    /// <summary>
    /// The end of the path: "ChallengeFinished" completes the kill-all task and stops the mission
    /// clock, then the main task decides between success and failure.
    /// </summary>
    private void FinishPath()
    {
        // Sent before the result is decided, because the kill-all task and the mission clock
        // depend on it.
        SendChallengeFinished();
        // A listener to CHALLENGE_FINISHED may already have ended the mission.
        if (_missionEnded)
        {
            return;
        }
        if (MonoSingleton<ChallengeBalance>.exists && CurrentMission != null
            && MonoSingleton<ChallengeBalance>.instance.HasMissionFailed())
        {
            // Ends the mission as failed without the death animation.
            MissionFailed("mainTaskNotCompleted", false);
        }
        else
        {
            // The path's end goes through the same delayed success as a main task completed
            // elsewhere.
            PlayerFinishedChallenge(1.5f);
        }
    }

    private void SendChallengeFinished()
    {
        if (_challengeFinishedSent)
        {
            return;
        }
        _challengeFinishedSent = true;
        Evt.Dispatch(Events.CHALLENGE_FINISHED);
    }

    private float GetGlobalBalanceValue(string property, float def)
    {
        // Uses the loaded challenge's global balance first, then the inspector's balance.
        Balance global = null;
        if (MonoSingleton<ChallengeBalance>.exists)
        {
            global = MonoSingleton<ChallengeBalance>.instance.balanceGlobal;
        }
        if (global == null)
        {
            global = balance;
        }
        // A property counts only if it is listed with the "prop_" prefix. Example:
        // "spawnTimeModifier" requires "prop_spawnTimeModifier" in properties; otherwise def is
        // returned.
        if (global == null || global.properties == null || System.Array.IndexOf(global.properties, "prop_" + property) < 0)
        {
            return def;
        }
        return global.Get(property, def);
    }

    public EnemyPath FindPathWithName(string pathName)
    {
        // The cache is rebuilt whenever a name is missing or its path has been destroyed, so each
        // lookup of an absent name searches the scene again.
        if (_pathsByName == null || !_pathsByName.ContainsKey(pathName) || _pathsByName[pathName] == null)
        {
            _pathsByName = new Dictionary<string, EnemyPath>();
            foreach (EnemyPath path in FindObjectsOfType<EnemyPath>())
            {
                // For paths with the same object name, the first one found is kept.
                if (!_pathsByName.ContainsKey(path.gameObject.name))
                {
                    _pathsByName.Add(path.gameObject.name, path);
                }
            }
        }

        EnemyPath found;
        if (_pathsByName.TryGetValue(pathName, out found))
        {
            return found;
        }
        DDebug.LogError("No enemy path named " + pathName, LogTags.defaultTag);
        return null;
    }

    /// <summary>The nearest living enemy whose centre can be seen from the given point.</summary>
    public Enemy ClosestVisibleEnemy(Vector3 position)
    {
        Enemy closest = null;
        // Squared distances avoid square roots. Enemies no nearer than the best so far are skipped
        // before any linecast.
        float closestSqr = float.MaxValue;
        foreach (Enemy enemy in FindObjectsOfType<Enemy>())
        {
            if (!enemy.alive || enemy.type != Enemy.Type.enemy)
            {
                continue;
            }
            Vector3 center = enemy.transform.position + enemy.centerOffset;
            float sqr = (center - position).sqrMagnitude;
            if (sqr >= closestSqr)
            {
                continue;
            }
            RaycastHit hit;
            // Only scenery blocks the view: a hit on any character still counts as a clear line.
            if (Physics.Linecast(position, center, out hit) && hit.collider != null
                && hit.collider.GetComponentInParent<Enemy>() == null)
            {
                // The line counts as blocked only when the first hit belongs to no Enemy. Hitting
                // any enemy, even one other than this one, still counts as a clear line.
                continue;
            }
            closest = enemy;
            closestSqr = sqr;
        }
        return closest;
    }

    #endregion

    #region Start of the mission

    /// <summary>Called by the briefings' play buttons.</summary>
    public void GoButtonClicked()
    {
        // Further clicks do nothing, and so does a click after the mission has ended.
        if (_missionStarted || _missionEnded)
        {
            return;
        }
        _missionStarted = true;

        if (UIManager.Instance != null)
        {
            UIManager.Instance.ShowHUD();
        }

        PlayerHealth health = playerHealth;
        if (health != null && health.playerSoundSet != null && health.playerSoundSet.levelStart != null
            && health.playerSoundSet.levelStart.Length > 0)
        {
            // Played only when the sound set has at least one level-start clip.
            health.PlayerLevelStartSound();
        }

        Evt.Dispatch(Events.CHALLENGE_STARTED);

        if (_points != null && _reachedPointIndex >= 0)
        {
            // The start point is placed again, now with its settings. Its arrival is then handled
            // like any other point, so its wave starts and its move-on flag applies.
            PlacePlayerAt(_points[_reachedPointIndex], true);
            OnPointReached(_reachedPointIndex);
        }
    }

    #endregion

    #region Pause

    /// <summary>
    /// Nested pauses are counted; the first one pauses. With showMenu the HUD is hidden, the
    /// camera locked and the music switched to the menu track.
    /// </summary>
    public void Pause(bool showMenu)
    {
        // The counter is raised before the menu is handled. Example: a cutscene calls Pause(false)
        // and the pause button then calls Pause(true), giving a count of 2. Resume(true) closes
        // the menu, but the mission stays paused until Resume(false).
        _pauseCount++;
        if (showMenu)
        {
            EnterPauseMenu();
        }
        if (_pauseCount > 1)
        {
            return;
        }

        paused = true;
        // The clock is not frozen here. Moving parts check paused, and enemies and the score are
        // held through their own calls below.
        TimeScaleController.GamePaused = true;
        PauseEnemies();
        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.Pause();
        }
        CameraController controller = cameraController;
        if (controller != null)
        {
            controller.PauseSounds();
        }

        Evt.Dispatch(Events.CHALLENGE_PAUSED);
        Evt<bool>.Dispatch(Events.MISSION_PAUSED, true);
    }

    public void Resume(bool hideMenu)
    {
        // An unmatched Resume does nothing, so the counter never goes below zero.
        if (_pauseCount == 0)
        {
            return;
        }
        // The menu is left before the count drops, so a menu closed during a nested pause still
        // restores the HUD and camera.
        if (hideMenu)
        {
            LeavePauseMenu();
        }
        _pauseCount--;
        if (_pauseCount > 0)
        {
            return;
        }

        paused = false;
        TimeScaleController.GamePaused = false;
        ResumeEnemies();
        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.Resume();
        }
        CameraController controller = cameraController;
        if (controller != null)
        {
            controller.ResumeSounds();
        }

        Evt.Dispatch(Events.CHALLENGE_RESUMED);
        Evt<bool>.Dispatch(Events.MISSION_PAUSED, false);
    }

    private void EnterPauseMenu()
    {
        if (_pauseMenuShown)
        {
            return;
        }
        _pauseMenuShown = true;

        UIManager ui = UIManager.Instance;
        // The HUD is hidden only if it was shown. This records that, so leaving the menu does not
        // show a HUD that some other script hid.
        _hudHiddenByPause = ui != null && ui.IsHUDEnabled();
        if (_hudHiddenByPause)
        {
            ui.HideHUD();
        }
        CameraController controller = cameraController;
        // Records whether a controller was there to lock, so leaving the menu only unlocks what
        // was locked.
        _pauseMenuLockedCamera = controller != null;
        if (_pauseMenuLockedCamera)
        {
            controller.LockUserControlls();
        }
        if (_ambientSound != null)
        {
            _ambientSound.MenuEntered();
        }
    }

    private void LeavePauseMenu()
    {
        if (!_pauseMenuShown)
        {
            return;
        }
        _pauseMenuShown = false;

        if (_hudHiddenByPause && UIManager.Instance != null)
        {
            UIManager.Instance.ShowHUD();
        }
        _hudHiddenByPause = false;
        if (_pauseMenuLockedCamera && cameraController != null)
        {
            cameraController.UnlockUserControlls();
        }
        _pauseMenuLockedCamera = false;
        if (_ambientSound != null)
        {
            _ambientSound.MenuLeft();
        }
    }

    /// <summary>The pause button: pauses and opens the pause popup.</summary>
    public void ShowPause()
    {
        // Ignored while the menu is open or after the end, so the pause count grows by one per
        // open menu.
        if (_pauseMenuShown || _missionEnded)
        {
            return;
        }
        Pause(true);
        if (PopupLoader.Instance != null)
        {
            PopupLoader.Instance.GetPopup<GamePausedPopup>(delegate (GamePausedPopup popup) { popup.Show(); });
        }
    }

    /// <summary>The resume button: closes the pause popup and resumes.</summary>
    public void HidePause()
    {
        // Resumes only a pause opened through the menu. This matches the single Pause(true) made
        // by ShowPause.
        if (!_pauseMenuShown)
        {
            return;
        }
        if (PopupLoader.Instance != null)
        {
            PopupLoader.Instance.HidePopup<GamePausedPopup>();
        }
        Resume(true);
    }

    /// <summary>Counted: enemies of every running wave (and their pending spawns) hold until the matching ResumeEnemies.</summary>
    public void PauseEnemies()
    {
        // The counter rises even when no wave runs, so waves started later are held too.
        _enemiesPauseCount++;
        foreach (EnemyWave wave in _activeWaves)
        {
            if (wave != null)
            {
                wave.Pause();
            }
        }
    }

    public void ResumeEnemies()
    {
        // Unmatched calls are ignored, so waves are never resumed more times than they were
        // paused.
        if (_enemiesPauseCount == 0)
        {
            return;
        }
        _enemiesPauseCount--;
        foreach (EnemyWave wave in _activeWaves)
        {
            if (wave != null)
            {
                wave.Resume();
            }
        }
    }

    #endregion

    #region Slow motion

    /// <summary>
    /// Starts (or restarts) the slow-motion boost for the item's duration in real seconds. The boost
    /// button follows it through "itemKey_timeUpdate" and "itemKey_end".
    /// </summary>
    public bool ApplyBulletTime(BulletTimeItem bulletTimeItem)
    {
        // Refused after the mission's end or once the player's health is zero or less.
        if (bulletTimeItem == null || _missionEnded)
        {
            return false;
        }
        PlayerHealth health = playerHealth;
        if (health != null && health.HealthValue <= 0f)
        {
            return false;
        }

        // Switching to a different item ends the previous item's button first. Re-applying the
        // same item simply restarts its countdown.
        if (slowMotionIsApplied && _slowMotionItem != null && _slowMotionItem.itemKey != bulletTimeItem.itemKey)
        {
            Evt.Dispatch(_slowMotionItem.itemKey + "_end");
        }

        _slowMotionItem = bulletTimeItem;
        // The floor of 0.01 seconds keeps the progress division in UpdateSlowMotion away from
        // zero.
        _slowMotionDuration = Mathf.Max(bulletTimeItem.Duration, 0.01f);
        _slowMotionElapsed = 0f;
        slowMotionIsApplied = true;
        // While boosts are suspended, the item is applied but the scale stays normal until
        // UpdateSlowMotion sees the suspension lift.
        TimeScaleController.SlowMotionBoost = !SlowMotionSuspended;
        Evt<float>.Dispatch(bulletTimeItem.itemKey + "_timeUpdate", 0f);
        return true;
    }

    public void CancelSlowMotion()
    {
        if (!slowMotionIsApplied)
        {
            return;
        }
        slowMotionIsApplied = false;
        // The scale is switched off before the end event, so listeners already see normal time.
        TimeScaleController.SlowMotionBoost = false;
        BulletTimeItem item = _slowMotionItem;
        _slowMotionItem = null;
        if (item != null)
        {
            Evt.Dispatch(item.itemKey + "_end");
        }
    }

    /// <summary>Scripted scenes that hide the HUD pause the boosts, slow motion included, unless told not to.</summary>
    private bool SlowMotionSuspended
    {
        get { return boostsArePaused && !dontPauseSlowMotionOnCutscenes; }
    }

    private void UpdateSlowMotion()
    {
        if (!slowMotionIsApplied)
        {
            return;
        }
        bool suspended = SlowMotionSuspended;
        // Writes only when the boost differs from the wanted state: on when not suspended, off
        // when suspended.
        if (TimeScaleController.SlowMotionBoost == suspended)
        {
            TimeScaleController.SlowMotionBoost = !suspended;
        }
        // Suspension and pause both hold the countdown. Neither one ends the boost.
        if (suspended || paused)
        {
            return;
        }

        // Counts real seconds, so the slowed scale does not stretch the boost. Example: with a
        // duration of 5, progress after 2.5 seconds is 0.5.
        _slowMotionElapsed += Time.unscaledDeltaTime;
        Evt<float>.Dispatch(_slowMotionItem.itemKey + "_timeUpdate", Mathf.Clamp01(_slowMotionElapsed / _slowMotionDuration));
        if (_slowMotionElapsed >= _slowMotionDuration)
        {
            CancelSlowMotion();
        }
    }

    #endregion

    #region Sounds and camera

    /// <summary>Loops a footstep clip on the player's own source while the camera walks.</summary>
    public void PlayWalkSound()
    {
        if (!_playerSoundsEnabled)
        {
            return;
        }
        PlayerHealth health = playerHealth;
        if (health == null || health.playerSoundSet == null || health.playerSoundSet.walkSounds == null
            || health.playerSoundSet.walkSounds.Length == 0)
        {
            return;
        }
        AudioSource source = WalkSource;
        if (source == null)
        {
            return;
        }
        AudioClip[] clips = health.playerSoundSet.walkSounds;
        // Each call picks a random clip, so a new walk may use a different footstep loop.
        source.clip = clips[Random.Range(0, clips.Length)];
        source.loop = true;
        source.Play();
        _walkSoundPlaying = true;
    }

    public void WalkingFinished()
    {
        // Only stops a loop this manager started, leaving other uses of the source alone.
        if (!_walkSoundPlaying)
        {
            return;
        }
        _walkSoundPlaying = false;
        AudioSource source = WalkSource;
        if (source != null)
        {
            source.Stop();
            // loop is cleared so later one-shot uses of the same source do not repeat.
            source.loop = false;
        }
    }

    private AudioSource WalkSource
    {
        get
        {
            if (_walkSource == null && PlayerObject != null)
            {
                // This is the player object's own AudioSource, separate from audioSource, which
                // lives on this manager. One is added if the player has none.
                _walkSource = PlayerObject.GetComponent<AudioSource>();
                if (_walkSource == null)
                {
                    _walkSource = PlayerObject.AddComponent<AudioSource>();
                }
            }
            return _walkSource;
        }
    }

    private SoundAsset WaveStartSound()
    {
        PlayerHealth health = playerHealth;
        if (health == null || health.playerSoundSet == null || health.playerSoundSet.waveStart == null
            || health.playerSoundSet.waveStart.Length == 0)
        {
            // Returns null when the set has no wave-start sounds. PlaySoundAsset then plays
            // nothing.
            return null;
        }
        return health.playerSoundSet.getWaveStartSound();
    }

    private void PlaySoundAsset(SoundAsset sound)
    {
        // Wave sounds respect the player-sounds switch, just as footsteps do.
        if (sound != null && sound.clip != null && audioSource != null && _playerSoundsEnabled)
        {
            audioSource.PlayOneShot(sound.clip, sound.volume);
        }
    }

    public void LockCameraOnTarget(Transform target, float maxCameraSpeed)
    {
        CameraController controller = cameraController;
        if (controller != null)
        {
            controller.LockCameraOnTarget(target, maxCameraSpeed);
        }
    }

    #endregion

    #region End of the mission

    /// <summary>
    /// The main task is done (or the path finished with it done): after the delay the challenge is
    /// closed through ChallengeBalance and the result popup is shown.
    /// </summary>
    public void PlayerFinishedChallenge(float delay)
    {
        // _missionEnded is set at once, so a death or failure during the delay is ignored.
        if (_missionEnded)
        {
            return;
        }
        _missionEnded = true;
        StopPlayer();
        SendChallengeFinished();
        // Negative delays are treated as zero. The call is tied to gameObject, which OnDestroy
        // passes to ActionManager.AbortTarget.
        Delayed.Call(Mathf.Max(delay, 0f), CompleteMission, gameObject);
    }

    private void CompleteMission()
    {
        CancelSlowMotion();
        // Enemies are held permanently here: nothing afterwards calls ResumeEnemies.
        PauseEnemies();
        DisableShooting();

        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.RefreshLastResults();
        }

        ChallengeMission mission = CurrentMission;
        PlayerHealth health = playerHealth;
        // The remaining health feeds the skill estimate, but not for survival or weapon-trial
        // runs.
        if (mission != null && health != null && !mission.IsSurvivalOrWeaponTrial)
        {
            Autobalance.UpdatePlayerSkill(health.Health, mission);
        }
        if (mission != null)
        {
            // A non-null mission means ChallengeBalance exists, since CurrentMission returns null
            // otherwise.
            MonoSingleton<ChallengeBalance>.instance.MissionFinished();
        }

        // Each ambient cue plays only when clips are set for it.
        if (_ambientSound != null && _ambientSound.missionComplete.Count > 0)
        {
            _ambientSound.MissionCompleted();
        }
        if (UIManager.Instance != null)
        {
            UIManager.Instance.HideHUD();
        }

        if (PopupLoader.Instance == null)
        {
            DDebug.LogError("No PopupLoader to show the mission result", LogTags.defaultTag);
            return;
        }
        // Shooting-range missions get their own success popup.
        if (mission != null && mission.missionType == ChallengeMission.Type.shootingRange)
        {
            PopupLoader.Instance.GetPopup<ShootingRangeSuccessPopup>(delegate (ShootingRangeSuccessPopup popup) { popup.Show(); });
        }
        else
        {
            PopupLoader.Instance.GetPopup<MissionSuccessPopup>(delegate (MissionSuccessPopup popup) { popup.Show(); });
        }
    }

    /// <summary>An enemy command ended the mission (an escape, a detonation...).</summary>
    public void PlayerMissionFailed()
    {
        MissionFailed("missionFailedByEnemy", false);
    }

    /// <summary>The player's health ran out. Survival and weapon-trial runs end with their result instead of a failure.</summary>
    public void PlayerDie(bool playDeathAnimation)
    {
        PlayerDown("playerDied", playDeathAnimation);
    }

    public void PlayerDieByHostages(bool ally)
    {
        // Hostage and ally deaths play the death animation, and each reports its own failure
        // reason.
        PlayerDown(ally ? "allyKilled" : "hostageKilled", true);
    }

    /// <summary>Killing a hostage or an ally costs the player's life.</summary>
    public void HostageKilled(bool ally = false)
    {
        if (_missionEnded)
        {
            return;
        }
        PlayerHealth health = playerHealth;
        if (health != null)
        {
            // With a health component, that component handles the kill. Without one, the player
            // dies at once.
            health.HostageKilled(ally);
        }
        else
        {
            PlayerDieByHostages(ally);
        }
    }

    private void PlayerDown(string reason, bool playDeathAnimation)
    {
        if (_missionEnded)
        {
            return;
        }
        ChallengeMission mission = CurrentMission;
        // In survival and weapon-trial runs, death is how the run ends: it goes to the success
        // path after missionFailedScreenDelay instead of failing.
        if (mission != null && mission.IsSurvivalOrWeaponTrial)
        {
            if (playDeathAnimation && cameraController != null)
            {
                cameraController.playerDies();
            }
            PlayerFinishedChallenge(missionFailedScreenDelay);
            return;
        }
        MissionFailed(reason, playDeathAnimation);
    }

    private void MissionFailed(string reason, bool playDeathAnimation)
    {
        if (_missionEnded)
        {
            return;
        }
        // Set before anything else, so the end runs once, even if a later call here triggers
        // another death.
        _missionEnded = true;
        StopPlayer();
        CancelSlowMotion();
        PauseEnemies();

        if (playDeathAnimation && cameraController != null)
        {
            cameraController.playerDies();
        }
        DisableShooting();

        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.PlayerDie();
        }

        ChallengeMission mission = CurrentMission;
        if (mission != null)
        {
            // A failure feeds zero health into the skill estimate.
            Autobalance.UpdatePlayerSkill(0f, mission);
            // The analytics event carries the average fps and the minimum and maximum frame times.
            FPSCounter.FPSPerformance performance = FPSCounter.GetLastLifetimePerformanceData();
            Evt<ChallengeMission, string, float, float, float>.Dispatch(Events.MISSION_FAILED, mission, reason,
                performance.fps, performance.frameTime.min, performance.frameTime.max);
            Evt<string>.Dispatch("GameAnalytics.PlayerStats", "missionFailed");
        }

        if (_ambientSound != null && _ambientSound.missionFailed.Count > 0)
        {
            _ambientSound.MissionFailed();
        }
        if (UIManager.Instance != null)
        {
            UIManager.Instance.HideHUD();
        }

        // Tied to gameObject, like the success call.
        Delayed.Call(missionFailedScreenDelay, ShowMissionFailedScreen, gameObject);
    }

    private void ShowMissionFailedScreen()
    {
        if (missionFailedScreen == null)
        {
            // Looked up in the scene only when the inspector gives no screen.
            missionFailedScreen = FindObjectOfType<MissionFailedScreen>();
        }
        if (missionFailedScreen == null)
        {
            DDebug.LogError("No MissionFailedScreen in the scene", LogTags.defaultTag);
            return;
        }
        missionFailedScreen.gameObject.SetActive(true);
    }

    private void StopPlayer()
    {
        // Clearing all three flags stops Update from walking on, even though Update also returns
        // once _missionEnded is set.
        _walking = false;
        _waitingAtPoint = false;
        _pathFinished = false;
        CameraController controller = cameraController;
        if (controller != null)
        {
            controller.CancelNavigation();
        }
        WalkingFinished();
    }

    private void DisableShooting()
    {
        CameraController controller = cameraController;
        if (controller != null)
        {
            // Only the controller's shooting flag is turned off. Aiming and camera movement are
            // not touched here.
            controller.playerShootingEnabled = false;
        }
    }

    /// <summary>Loads the mission again the way the mission map launches it.</summary>
    public void RestartCurrentLevel()
    {
        // Marked as ended first, so no result can appear while the next scene loads.
        _missionEnded = true;
        TimeScaleController.ResetTimeScale();

        ChallengeMission mission = CurrentMission;
        if (mission == null)
        {
            // Without a mission, the active scene is simply reloaded.
            SceneLoader.Instance.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            return;
        }

        // The challenge is loaded again into its current set.
        MonoSingleton<ChallengeBalance>.instance.LoadChallenge(mission, MonoSingleton<ChallengeBalance>.instance.currentSet);
        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.Reset();
        }
        // The new scene's FindStartingPoint reads this first, so the restart begins at the
        // mission's own checkpoint.
        UserPreferences.SelectedCheckpointName = mission.CheckpointName;
        UserPreferences.ChallengeMissionLevelName = mission.SceneName;
        Evt.Dispatch("StartedLoadingMission");
        SceneLoader.Instance.LoadScene(mission.SceneName);
    }

    /// <summary>
    /// Back to the mission map of the current world. abandoned is true when the player leaves a
    /// running mission from the pause popup, false after the mission has ended.
    /// </summary>
    public void ExitToMainMenu(bool abandoned)
    {
        if (abandoned && PopupLoader.Instance != null)
        {
            // Only an abandoning exit unloads the pause popup, since a finished mission never left
            // it open.
            PopupLoader.Instance.UnloadPopup<GamePausedPopup>();
        }
        _missionEnded = true;
        TimeScaleController.ResetTimeScale();

        ChallengeMission mission = CurrentMission;
        if (mission != null && mission.missionSet != null)
        {
            // Missions that belong to a set return to the map of their world. Anything else goes
            // to the main menu.
            SwitchSceneMapButton.SwitchScene(true, string.Empty);
        }
        else
        {
            SceneLoader.Instance.LoadMainMenu(string.Empty, true);
        }
    }

    #endregion
}
