using System;
using System.Collections.Generic;

/// <summary>
/// Picks the shooting range maps of a day and of a week from the defined maps. The pick depends
/// only on the date, so every player picks the same map for the same day; the first one stores it
/// in the database and the others read it back.
/// </summary>
public static class ShootingRangeMapManager
{
	/// <summary>A Monday; weeks are counted from it, Monday to Sunday.</summary>
	private static readonly DateTime FIRST_MONDAY = new DateTime(1970, 1, 5, 0, 0, 0, DateTimeKind.Utc);
	private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private static List<ShootingRangeMissionScene> Maps
	{
		get { return UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.ShootingRangeMissions; }
	}

	/// <summary>
	/// The map of the day: maps taken in turn, one a day, skipping the week's map when there is
	/// another. Null when no map is defined.
	/// </summary>
	public static ShootingRangeMissionScene GetDailyMission(DateTime serverTime, ShootingRangeMissionScene weeklyMission)
	{
		List<ShootingRangeMissionScene> maps = new List<ShootingRangeMissionScene>(Maps);
		maps.RemoveAll(x => x == null);
		if (maps.Count > 1 && weeklyMission != null)
		{
			maps.Remove(weeklyMission);
		}
		if (maps.Count == 0)
		{
			return null;
		}
		int day = (int)Math.Floor((serverTime.Date - EPOCH.Date).TotalDays);
		return maps[Modulo(day, maps.Count)];
	}

	/// <summary>
	/// The map of the week (Monday to Sunday): maps taken in turn, one a week. Null when no map is
	/// defined.
	/// </summary>
	public static ShootingRangeMissionScene GetWeeklyMission(DateTime serverTime)
	{
		List<ShootingRangeMissionScene> maps = new List<ShootingRangeMissionScene>(Maps);
		maps.RemoveAll(x => x == null);
		if (maps.Count == 0)
		{
			return null;
		}
		int week = (int)Math.Floor((serverTime.Date - FIRST_MONDAY.Date).TotalDays / 7.0);
		return maps[Modulo(week, maps.Count)];
	}

	private static int Modulo(int value, int count)
	{
		int result = value % count;
		return result < 0 ? result + count : result;
	}
}
