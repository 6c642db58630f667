/*
 * Keeps auto-balance tuning values and a player skill rating in Galnovia.PersistentData under
 * Autobalance keys, and adjusts the skill after primary missions based on remaining health. Health
 * at or above the target raises the skill. Health below it lowers the skill only when the best
 * equipped weapon meets the mission's recommended power. The result is always clamped to the
 * stored minimum and maximum.
 */
using UnityEngine;

public class Autobalance
{
	const float defaultTargetPlayerHealth = 0.5f;
	const float defaultPlayerSkill = 1f;
	const float defaultMinPlayerSkill = 0.5f;
	const float defaultMaxPlayerSkill = 3f;
	const float defaultMaxPlayerSkillChange = 0.15f;
	
	public static float TargetPlayerHealth
	{
		get
		{
			return Galnovia.PersistentData.GetFloat("Autobalance.TargetPlayerHealth", defaultTargetPlayerHealth, Galnovia.PersistentData.StartTrackMode.encrypted);
		} 
		set 
		{
			Galnovia.PersistentData.SetFloat("Autobalance.TargetPlayerHealth", value, true);
		}
	}
	
	public static float PlayerSkill
	{
		get
		{
			return Galnovia.PersistentData.GetFloat("Autobalance.PlayerSkill", defaultPlayerSkill, Galnovia.PersistentData.StartTrackMode.encrypted);
		} 
		set 
		{
			Galnovia.PersistentData.SetFloat("Autobalance.PlayerSkill", value, true);
		}
	}
	
	public static float MinPlayerSkill
	{
		get
		{
			return Galnovia.PersistentData.GetFloat("Autobalance.MinPlayerSkill", defaultMinPlayerSkill, Galnovia.PersistentData.StartTrackMode.encrypted);
		} 
		set 
		{
			Galnovia.PersistentData.SetFloat("Autobalance.MinPlayerSkill", value, true);
		}
	}
	
	public static float MaxPlayerSkill
	{
		get
		{
			return Galnovia.PersistentData.GetFloat("Autobalance.MaxPlayerSkill", defaultMaxPlayerSkill, Galnovia.PersistentData.StartTrackMode.encrypted);
		} 
		set 
		{
			Galnovia.PersistentData.SetFloat("Autobalance.MaxPlayerSkill", value, true);
		}
	}
	
	public static float MaxPlayerSkillChange
	{
		get
		{
			return Galnovia.PersistentData.GetFloat("Autobalance.MaxPlayerSkillChange", defaultMaxPlayerSkillChange, Galnovia.PersistentData.StartTrackMode.encrypted);
		} 
		set 
		{
			Galnovia.PersistentData.SetFloat("Autobalance.MaxPlayerSkillChange", value, true);
		}
	}
	
	public static void UpdatePlayerSkill(float normalizedHp, ChallengeMission mission)
	{
		// Only primary missions that are not yet finished change the skill; any other call does
		// nothing, including the log.
		if(mission.missionType == ChallengeMission.Type.primary && !mission.Finished)
		{
			if(normalizedHp >= TargetPlayerHealth)
			{
				// Example with the defaults: hp 0.75 gives multiplier (0.75 - 0.5) / 0.5 = 0.5, so
				// the skill delta is 0.075 before the mission weight. Full health reaches the 0.15
				// cap.
				float delta = 1f - TargetPlayerHealth;
				
				float multiplier =  (normalizedHp - TargetPlayerHealth) / delta;
				float skillDelta = Mathf.Min(multiplier * MaxPlayerSkillChange, MaxPlayerSkillChange);
				
				DDebug.Log(PlayerSkill + " -> Update player skill (weight = " +  mission.playerSkillChangeWeight + " hp = " +normalizedHp+") +" + skillDelta * mission.playerSkillChangeWeight, LogTags.autobalance);
				
				// The weight scales the capped delta, so a weight above 1 can move the skill by
				// more than MaxPlayerSkillChange before the range clamp.
				PlayerSkill = Mathf.Clamp(PlayerSkill + skillDelta * mission.playerSkillChangeWeight, MinPlayerSkill, MaxPlayerSkill);
			}
			else if(mission.RecommendedWeaponPower <= EquipmentManager.Instance.GetBestEquippedWeaponPower())
			{
				float delta = TargetPlayerHealth;
				
				// Example: hp 0.2 gives (0.5 - 0.2) / 0.5 = 0.6, so the skill drops by 0.09 times
				// the weight. Zero health gives the full 0.15.
				float multiplier =  (TargetPlayerHealth - normalizedHp) / delta;
				float skillDelta = Mathf.Min(multiplier * MaxPlayerSkillChange, MaxPlayerSkillChange);
				
				DDebug.Log(PlayerSkill + " -> Update player skill (weight = " +  mission.playerSkillChangeWeight +" hp = " +normalizedHp+") -" + skillDelta * mission.playerSkillChangeWeight, LogTags.autobalance);
				
				PlayerSkill = Mathf.Clamp(PlayerSkill - skillDelta * mission.playerSkillChangeWeight, MinPlayerSkill, MaxPlayerSkill);
			}
			DDebug.Log("Update player new value: " + PlayerSkill, LogTags.autobalance);
		}	
	}
}
