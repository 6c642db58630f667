/*
 * Base for PvP missions. Local shots are forwarded to the opponent through a shooting notifier,
 * and shot packages received from the opponent are replayed by a virtual shooter whose results
 * subclasses can handle. Scores are kept per nickname and pushed to the HUD score display after
 * each change. Finishing the mission writes the winner or a draw to the challenge's main task.
 * Awake sets up the shooter, notifier, score table and display before registering events, so they
 * are in place before any event arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class PvPMissionBehaviour : CustomMissionBehaviour
{
	public new struct Events
	{
		public const string SCORE_CHANGE = "PvPMissionBehaviour.SCORE_CHANGE";

		public const string PvP_RESULT = "PvPMissionBehaviour.PvP_RESULT";
	}

	[SerializeField]
	private GameObject _VirtualShooterGO;

	protected Dictionary<string, float> _scores;

	protected IVirtualShooter _virtualShooter;

	protected IShootingNotifier _shootingNotifier;

	protected IPvPScore _scoreDisplay;

	public void Awake()
	{
		// _VirtualShooterGO must hold an IVirtualShooter and this object an IShootingNotifier,
		// since both are used directly.
		_virtualShooter = _VirtualShooterGO.GetComponent<IVirtualShooter>();

		_shootingNotifier = GetComponent<IShootingNotifier>();

		_scores = new Dictionary<string, float>();

		LoadScoreDisplay();

		RegisterEvents();
	}

	public void Start()
	{
		if (MultiplayerMatch.Instance)
		{
			MultiplayerMatch.OpponentData opponent = MultiplayerMatch.Instance.Opponent;
			// A match with no opponent data labels replayed shots "Opponent".
			_virtualShooter.SetOwnerID((opponent != null) ? opponent.name : "Opponent");
		}
	}

	public void OnDestroy()
	{
		UnregisterEvents();
	}

	public override void InitializeBehaviour()
	{
	}

	public override void DestroyBehaviour()
	{
	}

	protected override void RegisterEvents()
	{
		Evt<Ray, Vector3, GameObject>.Register("PlayerWeapon.ShotFired", OnPlayerShoot);

		Evt<PlayerShootPackage>.Register("pvp.packageReceivedEvent", OnPlayerShootPackageReceived);
	}

	protected override void UnregisterEvents()
	{
		Evt<Ray, Vector3, GameObject>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);

		Evt<PlayerShootPackage>.Unregister("pvp.packageReceivedEvent", OnPlayerShootPackageReceived);
	}

	private void OnPlayerShoot(Ray ray, Vector3 destinationPoint, GameObject hitObject)
	{
		_shootingNotifier.NotifyShotFired(ray);
	}

	private void OnPlayerShootPackageReceived(PlayerShootPackage package)
	{
		Vector3 bulletDestination;
		// The received ray is replayed locally; the hit object and end point go to
		// ProcessVirtualShooterShotResults.
		GameObject hitObject = _virtualShooter.TakeAShot(new Ray(package.bulletOrigin, package.bulletDirection), out bulletDestination);
		ProcessVirtualShooterShotResults(hitObject, bulletDestination);
	}

	protected virtual void ProcessVirtualShooterShotResults(GameObject hitObject, Vector3 bulletDestination)
	{
	}

	protected void AddPoints(float numPoints, string nick)
	{
		if (_scores.ContainsKey(nick))
		{
			_scores[nick] += numPoints;
		}
		else
		{
			_scores.Add(nick, numPoints);
		}
		DisplayPoints();
	}

	protected virtual void DisplayPoints()
	{
		if (_scoreDisplay != null)
		{
			_scoreDisplay.SetScore(_scores);
		}
	}

	protected virtual void LoadScoreDisplay()
	{
		GameHud gameHud = UnityEngine.Object.FindObjectOfType<GameHud>();
		if (gameHud != null)
		{
			_scoreDisplay = gameHud.LoadPvPDuelScoreDisplay();
		}
	}

	protected override void FinishMission()
	{
		string empty = string.Empty;
		float num = 0f;
		foreach (KeyValuePair<string, float> score in _scores)
		{
			// The highest score wins, and a tie with the best so far reports a draw. For example,
			// {A: 3, B: 5} gives "WINNER: B" and {A: 3, B: 3} gives "DRAW".
			if (_scores[score.Key] > num)
			{
				empty = "WINNER: " + score.Key;
				num = score.Value;
			}
			else if (_scores[score.Key] == num)
			{
				empty = "DRAW";
			}
		}

		UnityHelpers.MonoSingleton<ChallengeBalance>.instance.mainTask.PvPResult = empty;

		base.FinishMission();
	}
}
