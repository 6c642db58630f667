/*
 * Counts kills reported by "TaskKillEvent" that meet optional weapon, enemy-name, headshot, barrel
 * and slow-motion conditions. With inARow set, a miss, an exploding-object hit or a kill that
 * fails a condition resets progress to zero. Without inARow, those events are ignored.
 */
using UnityEngine;
using System;

[Serializable]
public class TaskKill : TaskWithAmount
{
    #region data declarations
    [SerializeField]
    public WeaponItem weapon;
    [SerializeField]
    public string enemyPrefabName;
    [SerializeField]
    public bool headshotRequired;
    [SerializeField]
    public bool barrelRequired;
    [SerializeField]
    public bool slowMotionRequired;
    [SerializeField]
    public bool inARow;
    #endregion //data declarations

    private PlayerWeapon playerWeapon;
    #region Abstract implementation
    protected override void RegisterTaskEvent()
    {
        // The miss events are subscribed and unsubscribed based on inARow at call time, so inARow
        // must not change while the task is active.
        if (inARow)
        {
            Evt.Register("PlayerWeapon.ShotMissed", Cancel);
            Evt.Register("PlayerWeapon.ExplodingObjectHit", Cancel);
        }
        Evt<WeaponItem, Enemy, bool, bool>.Register("TaskKillEvent", HandleTaskKillEvent);
    }
    protected override void UnregisterTaskEvent()
    {
        if (inARow)
        {
            Evt.Unregister("PlayerWeapon.ShotMissed", Cancel);
            Evt.Unregister("PlayerWeapon.ExplodingObjectHit", Cancel);
        }
        Evt<WeaponItem, Enemy, bool, bool>.Unregister("TaskKillEvent", HandleTaskKillEvent);
    }
    #endregion

    private void HandleTaskKillEvent(WeaponItem data, Enemy enemy, bool headshot, bool barrel)
    {
        if (playerWeapon == null)
        {
            PlayerManager pm = UnityHelpers.MonoSingleton<PlayerManager>.instance;
            if (pm)
            {
                playerWeapon = pm.CameraControllerOwner.GetComponent<PlayerWeapon>();
            }
        }

        // Kills of non-enemy types, or kills that fail a required condition, go to Cancel.
        if (enemy.type != Enemy.Type.enemy || (slowMotionRequired && !UnityHelpers.MonoSingleton<PlayerManager>.instance.slowMotionIsApplied) || (headshotRequired && !headshot) || (barrelRequired && !barrel))
        {
            Cancel();
            return;
        }
        
        if (weapon != null || enemyPrefabName != null)
        {
            // Names match by substring, so any weapon or enemy whose name contains the configured
            // name passes. A missing weapon payload fails when a weapon is required.
            bool weaponOk = (weapon == null ? true : data != null ? data.name.Contains(weapon.name) : false);
            bool enemyOk = string.IsNullOrEmpty(enemyPrefabName) ? true : enemy.name.Contains(enemyPrefabName);
            
            if (weaponOk && enemyOk)
            {
                Accept();
            }
        }
        else
        {
            Accept();
        }
    }

    /// <summary>
    /// Checks only the count, enemy type and name, not the weapon or headshot conditions. It
    /// compares against increaseAmount: with increaseAmount 5 and 4 kills counted, it returns true.
    /// </summary>
    public bool IsLastEnemyToKill(Enemy enemy)
    {
        int currentAmount = GetAmount();
        if (currentAmount < increaseAmount - 1)
        {
            return false;
        }
        if (enemy.type != Enemy.Type.enemy)
        {
            return false;
        }
        return string.IsNullOrEmpty(enemyPrefabName) ? true : enemy.name.Contains(enemyPrefabName);
    }

    private void Cancel()
    {
        if (inARow)
        {
            SetAmount(0);
        }
    }

    private void Accept()
    {
        HandleTaskEvent();
    }
}
