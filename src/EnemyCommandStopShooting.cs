/*
 * Stops an enemy's shooting once it is neither reloading nor throwing. StartCommand stores the
 * enemy and its EnemyShooting and tries once; while the try is deferred, FixedUpdate retries every
 * tick until it stops the shooting and sets isDone. A missing or disabled EnemyShooting ends the
 * command at once.
 */
using UnityEngine;

/// <summary>
/// Stops shooting for the Enemy.
/// </summary>
[System.Serializable]
public class EnemyCommandStopShooting : EnemyCommand
{
    EnemyShooting shooting;
    Enemy enemy;

    public EnemyCommandStopShooting()
    {
    }

    public static string CommandName()
    {
        return "StopShooting";
    }

    public override void Destroy()
    {
        // Only clone instances drop their references and call the base cleanup.
        if (!isClone) return;

        shooting = null;
        enemy = null;
        base.Destroy();
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy e)
    {
        enemy = e;
        base.StartCommand(enemy);

        shooting = enemy.GetComponent<EnemyShooting>();

        TryStopShooting();
    }

    public override void FixedUpdate()
    {
        if (isDone == false)
        {
            TryStopShooting();
        }
    }

    void TryStopShooting()
    {
        if (shooting && shooting.enabled)
        {
            if (shooting.isReloading == false && shooting.isThrowing == false)
            {
                if (enemy.boss)
                {
                    enemy.BossTauntSound();
                }

                shooting.StopShooting();
                isDone = true;

                return;
            }
        }
        else
        {
            isDone = true;
        }
    }
}
