/*
 * Drives the level's audio layers: mission music, looping ambience, randomly spaced ambient
 * one-shots, enemy shouts and dog barks, kill-cam stingers, menu music and end-of-mission
 * stingers. Start picks clips, starts playback and subscribes the event handlers that OnDestroy
 * later unsubscribes. The kill handlers fade the mission music out under a stinger and, for the
 * two handlers that start a coroutine, bring it back once the stinger's clip length has passed.
 * Update runs two timers while no menu is shown: one spaces out ambient additions, the other is a
 * cooldown shared by shouts and barks. MenuEntered and MenuLeft cross-fade between menu and game
 * audio, and MissionCompleted or MissionFailed set missionEnded, which keeps the epic stinger from
 * restarting the music.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class AmbientSoundManager : MonoBehaviour
{
	public List<AudioClip> gameAmbient = new List<AudioClip>();

	public List<AudioClip> gameAmbientAdditions = new List<AudioClip>();

	public List<AudioClip> metroAmbient = new List<AudioClip>();

	public List<AudioClip> metroAmbientAdditions = new List<AudioClip>();

	public List<AudioClip> menuMusic = new List<AudioClip>();

	public List<AudioClip> missionComplete = new List<AudioClip>();

	public List<AudioClip> missionFailed = new List<AudioClip>();

	[HideInInspector]
	public AudioSource menuMusicSource;

	[HideInInspector]
	public AudioSource gameMusicSource;

	[HideInInspector]
	public AudioSource standardKillAnimMusicSource;

	[HideInInspector]
	public AudioSource epicKillAnimMusicSource;

	[HideInInspector]
	public AudioSource gameAmbientSource;

	[HideInInspector]
	public AudioSource additionsSource;

	public string missionMusicName;

	public string sniperMusicName;

	public List<AudioClip> terroristShout = new List<AudioClip>();

	public List<AudioClip> dogBark = new List<AudioClip>();

	/// <summary>
	/// Minimum seconds between any two shout or bark one-shots; both handlers reset the same timer.
	/// </summary>
	private const float terroristShoutCooldown = 2f;

	private const float terroristShoutChance = 0.5f;

	private const float dogBarkChance = 1f;

	private const float terroristShoutVolume = 0.8f;

	private const float killAnimTweenTime = 0.2f;

	private const float epicKillAnimTweenTime = 0.2f;

	private const float epicKillAnimFadeOutTime = 0.5f;

	private const float gameMusicVolume = 1f;

	/// <summary>
	/// Extra seconds, from x up to y, added after each ambient addition's own clip length.
	/// </summary>
	public Vector2 additionalAmbientRange = new Vector2(10f, 20f);

	/// <summary>
	/// Starts at 10, so the first ambient addition plays about ten seconds after Update begins
	/// counting.
	/// </summary>
	private float additionalAmbientTimer = 10f;

	/// <summary>
	/// Starts at 0 and shouts need it below zero, so no shout can play before Update has run once.
	/// </summary>
	private float terroristShoutTimer;

	private bool menu;

	private int terroristShoutIndex;

	/// <summary>
	/// Cleared on every scene load and set only by OnMissionStarted, so shouts and barks stay
	/// silent until a challenge starts, and for the whole of a shooting-range mission.
	/// </summary>
	private bool allowShouts;

	private bool standardKillAnimStarted;

	private bool epicKillAnimStarted;

	private bool missionEnded;

	private void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
	{
		allowShouts = false;
	}

	private void Awake()
	{
		// Removed in OnDestroy with an equal delegate; C# delegate removal matches by target and
		// method, so the new wrapper there still unsubscribes this one.
		SceneManager.sceneLoaded += new UnityAction<Scene, LoadSceneMode>(LevelLoadedCallback);
	}

	private void Start()
	{
		// Sniper missions swap in the sniper track; the loader plays it when loading finishes, not
		// right away.
		string missionMusicName = this.missionMusicName;
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.sniper)
		{
			missionMusicName = sniperMusicName;
		}
		AudioLoader.ActiveInstance.LoadAndSetSound(gameMusicSource, missionMusicName, AudioLoader.ActiveInstance.PlayOnLoaded);
		// Shuffles the shout clips once by sorting on fresh random GUIDs, so OnEnemySpawned can
		// walk them in order without early repeats.
		terroristShout = terroristShout.OrderBy((AudioClip a) => Guid.NewGuid()).ToList();
		menuMusicSource.clip = menuMusic[UnityEngine.Random.Range(0, menuMusic.Count)];
		// The menu track starts playing at zero volume so MenuEntered only has to fade it in.
		menuMusicSource.volume = 0f;
		menuMusicSource.Play();
		// Outside harbor and metro the ambience source keeps the clip it already had.
		menu = false;
		// Worlds other than harbor and metro keep whatever clip the source already had.
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.harbor)
		{
			gameAmbientSource.clip = gameAmbient[UnityEngine.Random.Range(0, gameAmbient.Count)];
		}
		else if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.metro)
		{
			gameAmbientSource.clip = metroAmbient[UnityEngine.Random.Range(0, metroAmbient.Count)];
		}
		gameAmbientSource.enabled = true;
		gameAmbientSource.loop = true;
		gameAmbientSource.Play();
		// NGUI's TweenVolume fades the ambience up over 0.5 s and the silent menu music toward
		// zero over 1 s.
		TweenVolume.Begin(gameAmbientSource.gameObject, 0.5f, 1f);
		TweenVolume.Begin(menuMusicSource.gameObject, 1f, 0f);
		EvtBase<EvtDelegate>.Register("ChallengeStarted", OnMissionStarted);
		EvtBase<EvtDelegate>.Register("EnemySpawned", OnEnemySpawned);
		EvtBase<EvtDelegate>.Register("DogSpawned", OnDogSpawned);
		EvtBase<EvtDelegate>.Register("OnHitStart", OnStandardKillAnimStarted);
		EvtBase<EvtDelegate>.Register("OnHitTargetBoard", OnTargetBoardHitAnimStarted);
		EvtBase<EvtDelegate>.Register("CameraAnimations.OnLastEnemyKillCam", OnEpicKillAnimStarted);
		EvtBase<EvtDelegate>.Register("uberEpicBulletReachedTarget", OnEpicKillAnimEnded);
	}

	public void OnDestroy()
	{
		gameAmbient.Clear();
		gameAmbientAdditions.Clear();
		metroAmbient.Clear();
		metroAmbientAdditions.Clear();
		menuMusic.Clear();
		missionComplete.Clear();
		missionFailed.Clear();
		terroristShout.Clear();
		dogBark.Clear();
		EvtBase<EvtDelegate>.Unregister("ChallengeStarted", OnMissionStarted);
		EvtBase<EvtDelegate>.Unregister("EnemySpawned", OnEnemySpawned);
		EvtBase<EvtDelegate>.Unregister("DogSpawned", OnDogSpawned);
		EvtBase<EvtDelegate>.Unregister("OnHitStart", OnStandardKillAnimStarted);
		EvtBase<EvtDelegate>.Unregister("OnHitTargetBoard", OnTargetBoardHitAnimStarted);
		EvtBase<EvtDelegate>.Unregister("CameraAnimations.OnLastEnemyKillCam", OnEpicKillAnimStarted);
		EvtBase<EvtDelegate>.Unregister("uberEpicBulletReachedTarget", OnEpicKillAnimEnded);
		StopAllCoroutines();
		SceneManager.sceneLoaded -= new UnityAction<Scene, LoadSceneMode>(LevelLoadedCallback);
	}

	private void OnStandardKillAnimStarted()
	{
		// Fades mission music out over 0.2 s while the stinger plays at full volume; after the
		// stinger's clip length the music is re-enabled, restarted from the top and set straight
		// to full volume with no fade.
		TweenVolume.Begin(gameMusicSource.gameObject, killAnimTweenTime, 0f);
		standardKillAnimMusicSource.enabled = true;
		standardKillAnimMusicSource.volume = 1f;
		standardKillAnimMusicSource.Play();
		StartCoroutine(WaitForSoundToFinish(standardKillAnimMusicSource, delegate
		{
			gameMusicSource.enabled = true;
			gameMusicSource.Play();
			gameMusicSource.volume = gameMusicVolume;
		}));
	}

	/// <summary>
	/// Same ducking as a standard kill, but no coroutine is started here, so the mission music
	/// stays faded until another handler or MenuLeft raises it.
	/// </summary>
	private void OnTargetBoardHitAnimStarted()
	{
		TweenVolume.Begin(gameMusicSource.gameObject, killAnimTweenTime, 0f);
		standardKillAnimMusicSource.enabled = true;
		standardKillAnimMusicSource.volume = 1f;
		standardKillAnimMusicSource.Play();
	}

	private void OnEpicKillAnimStarted()
	{
		epicKillAnimStarted = true;
		TweenVolume.Begin(gameMusicSource.gameObject, epicKillAnimTweenTime, 0f);
		epicKillAnimMusicSource.enabled = true;
		epicKillAnimMusicSource.volume = 1f;
		epicKillAnimMusicSource.Play();
		StartCoroutine(WaitForSoundToFinish(epicKillAnimMusicSource, delegate
		{
			// After MissionCompleted or MissionFailed the music must stay faded out, so the
			// restore is skipped.
			if (!missionEnded)
			{
				gameMusicSource.enabled = true;
				gameMusicSource.Play();
				gameMusicSource.volume = gameMusicVolume;
			}
		}));
	}

	private void OnEpicKillAnimEnded()
	{
		epicKillAnimStarted = false;
	}

	/// <summary>
	/// Waits the full length of the source's current clip, counted from when the coroutine starts,
	/// then runs the callback; StopAllCoroutines in OnDestroy drops any pending callback.
	/// </summary>
	private IEnumerator WaitForSoundToFinish(AudioSource sound, Action onFinished)
	{
		yield return new WaitForSecondsUnscaled(sound.clip.length);
		if (onFinished != null)
		{
			onFinished();
		}
	}

	private void Update()
	{
		// While a menu is shown both timers freeze, so no additions play over the menu and the
		// shout cooldown does not run down.
		if (!menu)
		{
			additionalAmbientTimer -= Time.deltaTime;
			terroristShoutTimer -= Time.deltaTime;
			if (additionalAmbientTimer < 0f)
			{
				AudioClip audioClip = null;
				// The zero-valued world draws from gameAmbientAdditions and every other world from
				// metroAmbientAdditions; the chosen list needs at least one clip.
				audioClip = ((UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world != 0) ? metroAmbientAdditions[UnityEngine.Random.Range(0, metroAmbientAdditions.Count)] : gameAmbientAdditions[UnityEngine.Random.Range(0, gameAmbientAdditions.Count)]);
				if (additionsSource != null)
				{
					additionsSource.PlayOneShot(audioClip);
				}
				// The next addition waits for this clip to finish plus a random gap, e.g. a 4 s
				// clip and a roll of 15 from the default 10–20 range gives 19 s.
				additionalAmbientTimer = audioClip.length + UnityEngine.Random.Range(additionalAmbientRange.x, additionalAmbientRange.y);
			}
		}
	}

	private void OnMissionStarted()
	{
		allowShouts = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType != ChallengeMission.Type.shootingRange;
		gameMusicSource.Play();
		TweenVolume.Begin(gameMusicSource.gameObject, 0.3f, 1f);
	}

	private void OnEnemySpawned()
	{
		// Only about half of the spawns that pass the cooldown try to shout.
		if (allowShouts && terroristShoutTimer < 0f && UnityEngine.Random.value < terroristShoutChance)
		{
			// Walks the shuffled list in order; once past the end, that call plays nothing, only
			// rewinds to the first clip, and still restarts the cooldown.
			if (terroristShoutIndex < terroristShout.Count)
			{
				additionsSource.PlayOneShot(terroristShout[terroristShoutIndex], terroristShoutVolume);
				terroristShoutIndex++;
			}
			else
			{
				terroristShoutIndex = 0;
			}
			terroristShoutTimer = terroristShoutCooldown;
		}
	}

	private void OnDogSpawned()
	{
		// Barks share the shout cooldown, so a recent shout also blocks a bark and the reverse.
		if (allowShouts && terroristShoutTimer < 0f && UnityEngine.Random.value < dogBarkChance)
		{
			additionsSource.PlayOneShot(dogBark[UnityEngine.Random.Range(0, dogBark.Count)]);
			terroristShoutTimer = terroristShoutCooldown;
		}
	}

	public void MenuEntered()
	{
		// Stinger sources are faded too, so a stinger still playing does not carry over into the
		// menu.
		menu = true;
		TweenVolume.Begin(menuMusicSource.gameObject, 0.5f, 1f);
		TweenVolume.Begin(gameMusicSource.gameObject, 1f, 0f);
		TweenVolume.Begin(standardKillAnimMusicSource.gameObject, 1f, 0f);
		TweenVolume.Begin(epicKillAnimMusicSource.gameObject, 1f, 0f);
		TweenVolume.Begin(gameAmbientSource.gameObject, 1f, 0f);
	}

	public void MenuLeft()
	{
		menu = false;
		// Unlike Start, which leaves the clip alone outside harbor and metro, this always picks a
		// new clip by the zero-world test, so every non-zero world gets metro ambience.
		gameAmbientSource.clip = ((UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world != 0) ? metroAmbient[UnityEngine.Random.Range(0, metroAmbient.Count)] : gameAmbient[UnityEngine.Random.Range(0, gameAmbient.Count)]);
		gameAmbientSource.enabled = true;
		gameAmbientSource.loop = true;
		gameAmbientSource.Play();
		TweenVolume.Begin(gameAmbientSource.gameObject, 0.5f, 1f);
		// Mission music fades back to full volume even if a stinger had ducked it.
		TweenVolume.Begin(gameMusicSource.gameObject, 1f, 1f);
		TweenVolume.Begin(menuMusicSource.gameObject, 1f, 0f);
	}

	private void FadeOutAllAmbient()
	{
		TweenVolume.Begin(menuMusicSource.gameObject, 1f, 0f);
		TweenVolume.Begin(gameMusicSource.gameObject, 1f, 0f);
		TweenVolume.Begin(gameAmbientSource.gameObject, 1f, 0f);
	}

	public void MissionCompleted()
	{
		// Set before fading so a pending epic stinger callback will not restart the music; the
		// stinger sources themselves are not faded here.
		missionEnded = true;
		FadeOutAllAmbient();
		NGUITools.PlaySound(missionComplete[UnityEngine.Random.Range(0, missionComplete.Count)]);
	}

	public void MissionFailed()
	{
		missionEnded = true;
		FadeOutAllAmbient();
		// NGUITools.PlaySound plays the picked clip as a UI sound; missionFailed needs at least
		// one entry.
		NGUITools.PlaySound(missionFailed[UnityEngine.Random.Range(0, missionFailed.Count)]);
	}
}
