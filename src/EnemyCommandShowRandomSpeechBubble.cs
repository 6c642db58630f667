/*
 * Wraps a list of speech-bubble commands and shows one of them chosen at random. The choice is
 * made in InitClone, which draws an index and stores a clone of that bubble, so each cloned
 * command can show a different bubble while the bubbles list is shared by reference with the
 * original. StartCommand, FixedUpdate and Finish forward to the selected bubble and copy its
 * isDone afterwards, so this command ends exactly when the chosen bubble does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows randomly one of the given speech bubbles on an enemy for a given duration
/// </summary>
[Serializable]
public class EnemyCommandShowRandomSpeechBubble : EnemyCommand
{
    public List<EnemyCommandShowSpeechBubble> bubbles;

    protected EnemyCommandShowSpeechBubble selectedBubble;
    const float hideDuration = 0.2f;

    public EnemyCommandShowRandomSpeechBubble()
    {
    }

    public override bool cloneable
    {
        get { return true; }
    }

    public static string CommandName()
    {
        return "ShowSpeechBubble";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandShowRandomSpeechBubble).clone = true;
        (other as EnemyCommandShowRandomSpeechBubble).bubbles = bubbles;
        // The integer overload of Random.Range excludes its upper bound, so with 3 bubbles the
        // index is 0, 1 or 2.
        EnemyCommandShowSpeechBubble randomBubble = (other as EnemyCommandShowRandomSpeechBubble).bubbles[UnityEngine.Random.Range(0, (other as EnemyCommandShowRandomSpeechBubble).bubbles.Count)];
        (other as EnemyCommandShowRandomSpeechBubble).selectedBubble = randomBubble.Clone() as EnemyCommandShowSpeechBubble;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        selectedBubble.StartCommand(enemy);
        isDone = selectedBubble.isDone;
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        estimatedDuration = selectedBubble.duration;
        return selectedBubble.duration;
    }

    public override void FixedUpdate()
    {
        selectedBubble.FixedUpdate();
        isDone = selectedBubble.isDone;
    }

    public void Finish()
    {
        selectedBubble.Finish();
        isDone = selectedBubble.isDone;
    }
}
