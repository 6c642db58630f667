/*
 * Holds the enemy until every listed melee queue slot is free, then claims those slots if block is
 * set. The slots are a static array shared by all instances. A claim by one enemy therefore blocks
 * every other enemy using those indices until ResetQueue frees all slots at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
/// Command for enemies to queue up and check melee attack queue.
/// Used to manage the melee attacks.
[System.Serializable]
public class EnemyCommandQueueUp : EnemyCommand
{
    /// <summary>
    /// There are ten slots, so an index outside 0 to 9 in queueIndices throws in FixedUpdate.
    /// </summary>
    public static bool[] IsQueueFree = new bool[] { true, true, true, true, true, true, true, true, true, true };
    public List<int> queueIndices = new List<int>();
    public bool block = true;

    private Enemy enemy;

    private const float duration = 100;

    public override bool cloneable { get { return true; } }

    /// \return "QueueForMelee" as the Command's name
    public static string CommandName()
    {
        return "QueueForMelee";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandQueueUp).clone = true;
        (other as EnemyCommandQueueUp).block = block;
        (other as EnemyCommandQueueUp).queueIndices = new List<int>(queueIndices.Count);
        // Builds a fresh list so a clone and its source never share one list of indices.
        foreach (int i in queueIndices)
        {
            (other as EnemyCommandQueueUp).queueIndices.Add(i);
        }
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        this.enemy = enemy;
        base.StartCommand(enemy);
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        this.estimatedDuration = duration;
        return duration;
    }

    public override void FixedUpdate()
    {
        // check if queue is free
        foreach (int i in queueIndices)
        {
            // Any busy slot leaves the command waiting until a later FixedUpdate. An empty index
            // list passes at once.
            if (!IsQueueFree[i])
            {
                return;
            }
        }

        // quee is free, mark as busy
        if (block)
        {
            // With block false, the command finishes as soon as the slots are free, without
            // claiming them.
            enemy.isOccupyingMeleeQueue = true;
            foreach (int i in queueIndices)
            {
                enemy.occupyingQueueIndices.Add(i);
                IsQueueFree[i] = false;
            }
        }

        isDone = true;
    }

    public static void ResetQueue()
    {
        for (int i = 0; i < IsQueueFree.Length; i++)
        {
            IsQueueFree[i] = true;
        }
    }
}
