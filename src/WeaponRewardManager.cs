/*
 * Static lookup from a weapon key to a localized reason explaining how that weapon is earned. On
 * the first query, it builds one list from every world's primary, spec-op, sniper and boss
 * missions, then from ranks, and removes duplicate keys. Both queries then do a linear scan of
 * that cached list, checking at most the cached count.
 */
using System.Collections.Generic;

public static class WeaponRewardManager {
	
	private const string REPLACE_KEY_INDEX = "[index]";
	
	private static List<WeaponReward> _allWeaponRewards;
	private static int _numWeaponRewards;

	public static bool IsWeaponAReward(string weaponKey) {
		// Built only when the list is null. If PersistentAssets was missing at that moment, the
		// empty list is kept and never rebuilt.
		if (_allWeaponRewards == null) {
			GetAllWeaponRewards();
		}
		
		for (int scanRewardsIndex = 0; scanRewardsIndex < _numWeaponRewards; scanRewardsIndex++) {
			if (_allWeaponRewards[scanRewardsIndex].weapon.itemKey == weaponKey) {
				return true;
			}
		}
		
		return false;
	}

	public static string GetWeaponRewardReason(string weaponKey) {
		if (_allWeaponRewards == null) {
			GetAllWeaponRewards();
		}
		
		for (int scanRewardsIndex = 0; scanRewardsIndex < _numWeaponRewards; scanRewardsIndex++) {
			if (_allWeaponRewards[scanRewardsIndex].weapon.itemKey == weaponKey) {
				return _allWeaponRewards[scanRewardsIndex].reason;
			}
		}
		
		return string.Empty;
	}

	private static void GetAllWeaponRewards() {
		_allWeaponRewards = new List<WeaponReward>();
		
		if (PersistentAssets.instance != null) {
			// Weapon Rewards in worlds
			List<ChallengeMissionSet> worldMissionSets = PersistentAssets.instance.allWorldsMissions.missionSets;
			for (var index = 0; index < worldMissionSets.Count; index++) {
				ChallengeMissionSet worldMissionSet = worldMissionSets[index];
				// The template gets the world number as {0} and the literal [index] as {1}.
				// IncludeWeaponRewardsFrom later replaces [index] with the mission number. For
				// world 2, mission 3, both 2 and 3 end up in the text.
				IncludeWeaponRewardsFrom(worldMissionSet.missions, string.Format(Localization.Get("completeStagePrimaryMission"), (index+1).ToString(), REPLACE_KEY_INDEX), ref _allWeaponRewards);
				IncludeWeaponRewardsFrom(worldMissionSet.specOps, string.Format(Localization.Get("completeStageSpecOp"), (index+1).ToString(), REPLACE_KEY_INDEX), ref _allWeaponRewards);
				IncludeWeaponRewardsFrom(worldMissionSet.sniper, string.Format(Localization.Get("completeStagesSniperMission"), (index+1).ToString(), REPLACE_KEY_INDEX), ref _allWeaponRewards);
				// Boss reasons get an empty {1}, so they contain no mission number.
				IncludeWeaponRewardsFrom(worldMissionSet.boss, string.Format(Localization.Get("completeStagesBossMission"), (index+1).ToString(), string.Empty), ref _allWeaponRewards);
			}
			
			// Weapon Rewards in ranks
			List<RanksDefinition.Rank> ranks = PersistentAssets.instance.ranks.ranks;
			var ranksCount = ranks.Count;
			
			for (var index = 0; index < ranksCount; index++) {
				if (ranks[index].gunReward != null) {
					var rankReward = new WeaponReward();
					rankReward.weapon = ranks[index].gunReward;
					// Ranks are numbered from 1, so the first rank's reward reads as rank 1.
					rankReward.reason = string.Format(Localization.Get("reachRankLevel"), (index+1).ToString());
					
					_allWeaponRewards.Add(rankReward);
				}
			}
		} else {
			DDebug.LogError("Trying to get weapon rewards but PersistantObject not yet initialized - returning empty list");
		}
		
		RemoveWeaponRewardDuplicates();
		// The count is taken after duplicate removal because the query loops stop at this number.
		_numWeaponRewards = _allWeaponRewards.Count;
	}
	
	private static void IncludeWeaponRewardsFrom(List<ChallengeMission> missions, string reasonPrefix, ref List<WeaponReward> weaponRewards) {
		var missionsCount = missions.Count;
		for (var index = 0; index < missionsCount; index++) {
			var mission = missions[index];
			if (mission.gunReward != null) {
				var missionReward = new WeaponReward();
				missionReward.weapon = missions[index].gunReward;
				// Missions are numbered from 1 within their category, counting missions without a
				// reward too.
				missionReward.reason = reasonPrefix.Replace(REPLACE_KEY_INDEX, (index+1).ToString());
				
				weaponRewards.Add(missionReward);
			}
		}
	}
	
	private static void RemoveWeaponRewardDuplicates() {
		if (_allWeaponRewards == null) {
			return;
		}
		
		int rewardsCount = _allWeaponRewards.Count;
		string weaponKey;
		List<string> addedKeys = new List<string>();
		
		// Walking backwards keeps RemoveAt from shifting entries not yet visited. It also means
		// the last entry for a key survives, so a rank reward wins over a mission reward for the
		// same weapon.
		for (int index = rewardsCount - 1; index > -1; index--) {
			weaponKey = _allWeaponRewards[index].weapon.itemKey;
			if (addedKeys.Contains(weaponKey)) {
				_allWeaponRewards.RemoveAt(index);
			} else {
				addedKeys.Add(weaponKey);
			}
		}
	}
	public class WeaponReward {
    	/// <summary>
    	/// Both fields are excluded from serialization; the entries exist only in this runtime
    	/// cache.
    	/// </summary>
    	[System.NonSerialized] public WeaponItem weapon;
    	[System.NonSerialized] public string reason;
	}
}
