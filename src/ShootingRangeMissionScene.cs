using System;
using UnityEngine;

/// <summary>
/// A shooting range map: the scene and checkpoint of MissionScene, the mission and set it is
/// played as, the id the daily/weekly pick stores in the database, and how its score counts.
/// </summary>
public class ShootingRangeMissionScene : MissionScene
{
	public enum ShootingRangeMissionType
	{
		/// <summary>Points scored before the countdown ends; more is better.</summary>
		byPoints,
		/// <summary>Time to clear all the waves; less is better.</summary>
		byTime
	}

	/// <summary>Id of the map in the database's daily and weekly picks.</summary>
	public string id;
	public ChallengeMission mission;
	public ChallengeMissionSet set;
	public string missionSpriteName;
	public ShootingRangeMissionType missionType;

	/// <summary>
	/// Server day (daily) or week (weekly) the current run started in; its score is posted to that
	/// period's leaderboard.
	/// </summary>
	[NonSerialized]
	public string missionStartedDate;

	public ShootingRangeLeaderboardScoreView.Score.ScoreFormatting ScoreFormatting
	{
		get
		{
			return missionType == ShootingRangeMissionType.byPoints
				? ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points
				: ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.time;
		}
	}
}
