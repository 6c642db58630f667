/*
 * Makes the enemy fight other enemies. It scans for the closest visible enemy-type unit, turns
 * toward it and shoots until the unit's health runs out, then scans again. The command only ends
 * when an end-of-wave or challenge-finished event calls Done. Done stops shooting, clears the
 * action animation and unregisters both handlers. Targets carry an EnemyTargetOtherEnemy
 * component, which is added on demand with defaultHealth.
 */
using UnityEngine;
using UnityHelpers;


/// \ingroup Commands
/// Command used to set into the shooting to enemies state
[System.Serializable]
public class EnemyCommandShootToEnemies : EnemyCommand
{
    /// Default shooting health value
    public float defaultHealth = 3;
    /// Always override the health of a target that already has one
    public bool alwaysOverrideHealth = false;

    private const float rotateSpeed = 10;
    private const float scanCooldownDuration = 0.5f;
    private EnemyShooting shooting;
    private EnemyTargetOtherEnemy shootingTarget;
    private bool isShooting = false;

    /// <summary>
    /// Counts down each FixedUpdate. A scan runs only once the timer drops below zero, and the
    /// timer then resets to half a second.
    /// </summary>
    private float scanCooldownTimer = 0;

    public override bool cloneable { get { return true; } }

    /// \return "ShootToEnemies" as the Command's name
    public static string CommandName()
    {
        return "ShootToEnemies";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandShootToEnemies).clone = true;
        (other as EnemyCommandShootToEnemies).defaultHealth = this.defaultHealth;
        (other as EnemyCommandShootToEnemies).alwaysOverrideHealth = this.alwaysOverrideHealth;
        return other;
    }

    /// <summary>
    /// Unregisters both handlers on disable, so the events no longer call Done.
    /// </summary>
    void OnDisable()
    {
        Evt.Unregister("EndWaveEvent", Done);
        Evt.Unregister("ChallengeFinished", Done);
    }

    void Done()
    {
        isDone = true;
        shootingTarget = null;
        shooting.StopShooting();
        target.anim.stateAction = " ";
        target.anim.SetCurrentAnim(Time.fixedDeltaTime, false, false, false);

        Evt.Unregister("EndWaveEvent", Done);
        Evt.Unregister("ChallengeFinished", Done);
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        shooting = enemy.GetComponent<EnemyShooting>();

        // Kept false here because only Done finishes this command.
        isDone = false;

        Evt.Register("EndWaveEvent", Done);
        Evt.Register("ChallengeFinished", Done);
    }

    public override void FixedUpdate()
    {
        scanCooldownTimer -= Time.fixedDeltaTime;

        // A missing or dead target triggers a rescan. While the cooldown is still running,
        // newTarget stays null and this frame only stops any ongoing shooting.
        if (shootingTarget == null || shootingTarget.Health <= 0)
        {
            Enemy newTarget = null;

            //The timer is used to share the execution of this command among all enemies.
            if (scanCooldownTimer < 0)
            {
                scanCooldownTimer = scanCooldownDuration;
                // The scan starts from one unit above the enemy's position.
                newTarget = MonoSingleton<PlayerManager>.instance.ClosestVisibleEnemy(target.transform.position + Vector3.up);
            }

            if (isShooting)
            {
                isShooting = false;
                shooting.StopShooting();
                target.anim.stateAction = " ";
                target.anim.SetCurrentAnim(Time.fixedDeltaTime, false, false, false);
            }

            // Only enemy-type units are valid targets; others are ignored and the scan repeats
            // after the cooldown.
            if (newTarget != null && newTarget.type == Enemy.Type.enemy)
            {
                shootingTarget = newTarget.GetComponent<EnemyTargetOtherEnemy>();
                if (shootingTarget == null)
                {
                    shootingTarget = newTarget.gameObject.AddComponent<EnemyTargetOtherEnemy>();
                    shootingTarget.health = defaultHealth;
                }
                else if (alwaysOverrideHealth)
                {
                    shootingTarget.health = defaultHealth;
                }
                shooting.SetCustomTarget(shootingTarget, Vector3.up);
            }
        }
        else
        {
            RotateTowardsTarget();
            // Shooting starts once, when the heading comes within tolerance, and continues while
            // the turn keeps tracking the target.
            if (!isShooting && IsRotatedTowardsTarget)
            {
                isShooting = true;
                shooting.StartShooting();
            }
        }
    }

    public void RotateTowardsTarget()
    {
        Vector3 direction = shootingTarget.transform.position - target.transform.position;
        direction.y = 0;

        // The forward vector moves by at most rotateSpeed times the frame time per call.
        target.transform.forward = Vector3.MoveTowards(target.transform.forward, direction.normalized, rotateSpeed * Time.deltaTime);
    }

    bool IsRotatedTowardsTarget
    {
        get
        {
            Vector3 direction = shootingTarget.transform.position - target.transform.position;
            Vector3 forward = target.transform.forward;
            direction.y = forward.y = 0;

            // Passes when the two vectors differ by less than 0.1 in length, which for unit
            // vectors is about 5.7 degrees.
            return (target.transform.forward - direction.normalized).magnitude < 0.1f;
        }
    }

}
