/*
 * Enemy balance table: each prop_ list is a BalanceProperty curve from Balance, and the def_
 * fields supply fallbacks for GetDefault. The simple getters read only the first step's value. The
 * four hit-time getters also multiply by an aiming factor set from outside and, except in sniper
 * and survival or weapon-trial missions, divide by the player's skill. balanceSteps maps kill
 * counts to an increase of the enemy-per-path limit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

[System.Serializable]
public class BalanceEnemy : Balance
{
    #region Fields and Properties

    [SerializeField]
    public List<BalanceProperty> prop_killScore;

    [SerializeField]
    public List<BalanceProperty> prop_hp;

    [SerializeField]
    public List<BalanceProperty> prop_shotsPerSecond;

    [SerializeField]
    public List<BalanceProperty> prop_serieDuration;

    [SerializeField]
    public List<BalanceProperty> prop_delayBetweenSeries;

    [SerializeField]
    public List<BalanceProperty> prop_accurancy;

    [SerializeField]
    public List<BalanceProperty> prop_startDelay;

    [SerializeField]
    public List<BalanceProperty> prop_damage;

    [SerializeField]
    public List<BalanceProperty> prop_reloadingDuration;

    [SerializeField]
    public List<BalanceProperty> prop_bulletVelocityRPG;
    
    [SerializeField]
    public List<BalanceProperty> prop_bulletVelocityGrenade;
    
    [SerializeField]
    public List<BalanceProperty> prop_velocityWalk;
    
    [SerializeField]
    public List<BalanceProperty> prop_velocityRun;
    
    [SerializeField]
    public List<BalanceProperty> prop_velocityRoll;

    [SerializeField]
    public List<BalanceProperty> prop_velocityRunStrafe;


    [SerializeField]
    public List<BalanceProperty> prop_startHitMin;

    [SerializeField]
    public List<BalanceProperty> prop_startHitMax;

    [SerializeField]
    public List<BalanceProperty> prop_continueHitMin;

    [SerializeField]
    public List<BalanceProperty> prop_continueHitMax;

    public float def_velocityWalk = 1;
    public float def_velocityRun = 6;
    public float def_velocityRoll = 3.4f;
    public float def_velocityRunStrafe = 3.0f;

    /// <summary>
    /// Kill thresholds must be in ascending order, since GetBalanceChangeFor stops at the first one
    /// above the kill count.
    /// </summary>
    [SerializeField]
    BalanceChange[] balanceSteps;

    /// <summary>
    /// Multiplies all four hit-time values; it stays 1 until SetAimingTimeFactor is called.
    /// </summary>
    float _aimingTimeFactor = 1.0f;

    #endregion

    public void SetAimingTimeFactor(float factor) {
        _aimingTimeFactor = factor;
    }

    #region Public Methods

    /// <summary>
    /// Each getter reads element 0 only, so these lists need at least one step and any later steps
    /// have no effect here.
    /// </summary>
    public float GetSerieDuration() { return prop_serieDuration[0]._value; }
    public float GetDelayBetweenSeries() { return prop_delayBetweenSeries[0]._value; }
    public float GetAccuracy() { return prop_accurancy[0]._value; }
    public float GetStartDelay() { return prop_startDelay[0]._value; }
    public float GetDamage() { return prop_damage[0]._value; }
    public float GetReloadingDuration() { return prop_reloadingDuration[0]._value; }    
    public float GetBulletVelocityGrenade() { return prop_bulletVelocityGrenade[0]._value; }
    public float GetBulletVelocityRPG() { return prop_bulletVelocityRPG[0]._value; }
    public float GetShotsPerSecond() { return prop_shotsPerSecond[0]._value; }

    /// <summary>
    /// In sniper, survival or weapon-trial missions the value is only scaled by the aiming factor.
    /// Elsewhere it is also divided by Autobalance.PlayerSkill: a base of 0.8 with factor 1 gives
    /// 0.4 at skill 2 and 1.6 at skill 0.5. The other three hit getters follow the same rule.
    /// </summary>
    public float GetStartHitMin() 
    {
        var challengeMission = ChallengeBalance.instance.currentMission;
        if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.sniper || challengeMission.IsSurvivalOrWeaponTrial)
        return prop_startHitMin[0]._value * _aimingTimeFactor;       
    else
        return prop_startHitMin[0]._value * _aimingTimeFactor / Autobalance.PlayerSkill; 
    }
    public float GetStartHitMax() 
    {
        var challengeMission = ChallengeBalance.instance.currentMission;
        if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.sniper || challengeMission.IsSurvivalOrWeaponTrial)
        return prop_startHitMax[0]._value * _aimingTimeFactor;
    else
        return prop_startHitMax[0]._value * _aimingTimeFactor / Autobalance.PlayerSkill;
    }
    public float GetContinueHitMin() {
        var challengeMission = ChallengeBalance.instance.currentMission;
        if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.sniper || challengeMission.IsSurvivalOrWeaponTrial)
        return prop_continueHitMin[0]._value * _aimingTimeFactor;
    else
        return prop_continueHitMin[0]._value * _aimingTimeFactor / Autobalance.PlayerSkill;
    }
    public float GetContinueHitMax() 
    {
        var challengeMission = ChallengeBalance.instance.currentMission;
        if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.sniper || challengeMission.IsSurvivalOrWeaponTrial)
        return prop_continueHitMax[0]._value * _aimingTimeFactor;
    else
        return prop_continueHitMax[0]._value * _aimingTimeFactor / Autobalance.PlayerSkill;
    }

    /// <summary>
    /// Returns 0 when no step has been reached yet or none are configured.
    /// </summary>
    public int GetPathLimitIncrease(int numKills)
    {
        BalanceChange activeBalanceStep = GetBalanceChangeFor(numKills);

        if (activeBalanceStep == null)
            return 0;
        
        return activeBalanceStep.pathLimitIncrease;        
    }

    #endregion


    /// <summary>
    /// Walks the steps in order and keeps the last one whose threshold the kill count meets. With
    /// thresholds 5, 10 and 20, 12 kills selects the 10 step, 25 kills selects the 20 step, and 4
    /// kills returns null.
    /// </summary>
    BalanceChange GetBalanceChangeFor(int numKills)
    {
        if (balanceSteps == null || balanceSteps.Length == 0)
            return null;
        
        BalanceChange activeStep = null;

        for (int i = 0; i < balanceSteps.Length; i++)
        {
            if (numKills >= balanceSteps[i].killThreshold)
                activeStep = balanceSteps[i];
            else
                break;
        }

        return activeStep;
    }
}

[System.Serializable]
class BalanceChange
{
    [Tooltip("If user killed more enemies than the threshold -> several modifications can be made")]
    public int killThreshold;

    [Tooltip("After reaching kill threshold the limit of max enemies on path will be increased by this value")]
    public int pathLimitIncrease;
}
