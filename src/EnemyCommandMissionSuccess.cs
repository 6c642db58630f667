using System;
using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
/// Force the success of the mission.
[System.Serializable]
public class EnemyCommandMissionSuccess : EnemyCommand
{
    /// Custom delay for the mission to end successfully.
    public float delay = 0f;

    /// \return "MissionSuccess" as the Command's name
    public static string CommandName()
    {
        return "MissionSuccess";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandMissionSuccess).clone = true;
        (other as EnemyCommandMissionSuccess).delay = this.delay;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        // we are not going to use the base implementation
        MonoSingleton<ChallengeBalance>.instance.ForceMissionSuccess(delay);

        // arbitrary delay
        Sequence delayAction = new Sequence(new FiniteTimeAction[]
        {
            new DelayTime(delay),
            new Call(() => {
                isDone = true;
            })
        });

        delayAction.Start(null);
    }

    public override void FixedUpdate()
    {
    }
}
