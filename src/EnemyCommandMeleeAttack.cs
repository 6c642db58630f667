/*
 * Starts the enemy's hitting component when one is present and finishes at once, so the command
 * does not wait for the attack.
 */
using UnityEngine;

/// \ingroup Commands
/// Stores melee attack data
[System.Serializable]
public class EnemyCommandMeleeAttack : EnemyCommand
{
    /// \return "MeeleAttack" as the Command's name
    public static string CommandName()
    {
        return "MeeleAttack";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        EnemyHitting eh = enemy.gameObject.GetComponent<EnemyHitting>();
        if (eh != null)
        {
            eh.StartHitting();
        }

        // Set even when no EnemyHitting exists, so a missing component does not stall the command.
        isDone = true;
    }

    public override void FixedUpdate()
    {

    }
}
