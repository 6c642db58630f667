/*
 * Times a challenge with a stopwatch driven by events. Start zeroes and starts the clock, pause
 * and finish bank the elapsed time and stop it, and resume restarts it. When not paused, GameExit
 * banks time and GameResume restarts the clock. Remains returns elapsed whole seconds, and IsDone
 * compares that to maxMissionTime: below the limit, or above it when timeBelowLimit is false.
 */
using UnityEngine;
using System;

[Serializable]
public class TaskMissionTime : Task
{
    #region data declarations
    /// <summary>
    /// Event names shared with the code that raises them.
    /// </summary>
    public const string challengeStarted = "ChallengeStarted";
    public const string challengeFinished = "ChallengeFinished";
    public const string challengePaused = "ChallengePaused";
    public const string challengeResumed = "ChallengeResumed";
    public const string gameExit = "GameExit";
    public const string gameResume = "GameResume";
    public float maxMissionTime;
    public bool timeBelowLimit = true;

    private bool paused = false;
    private float timePassed = 0;
    private float lastTime = 0;
    private bool started = false;
    #endregion //data declarations

    #region Abstract implementation
    public override void OnEnter()
    {
        Evt.Register(challengeStarted, MissionStart);
        Evt.Register(challengeFinished, MissionFinish);
        Evt.Register(challengePaused, MissionPause);
        Evt.Register(challengeResumed, MissionResumed);
        Evt.Register(gameExit, GameExit);
        Evt.Register(gameResume, GameResume);
    }

    public override void OnExit()
    {
        Evt.Unregister(challengeStarted, MissionStart);
        Evt.Unregister(challengeFinished, MissionFinish);
        Evt.Unregister(challengePaused, MissionPause);
        Evt.Unregister(challengeResumed, MissionResumed);
        Evt.Unregister(gameExit, GameExit);
        Evt.Unregister(gameResume, GameResume);
    }
    #endregion //abstract

    /// <summary>
    /// Never done before a start event. Example: start at 10 s, pause at 25, resume at 40 and
    /// finish at 50 give 25; with a limit of 30 and timeBelowLimit set, the task is done.
    /// </summary>
    public override bool IsDone()
    {
        if ( !started) return false;

        if ( timeBelowLimit )
        {
            return Remains() < maxMissionTime;
        }
        else 
        {
            return Remains() > maxMissionTime;
        }
    }

    /// <summary>
    /// Clears only the started flag; the next start event zeroes timePassed.
    /// </summary>
    public override void Reset(int loop = 0)
    {
        started = false;
        base.Reset();
    }

    private void MissionStart()
    {
        lastTime = Time.time;
        timePassed = 0;
        started = true;
        paused = false;
    }

    private void MissionFinish()
    {
        // The clock stops at the finish: the total is frozen like a pause, so the check that
        // follows does not count the run twice.
        if (paused) return;
        timePassed += (Time.time - lastTime);
        paused = true;
    }

    private void MissionPause()
    {
        timePassed += (Time.time - lastTime);
        paused = true;
    }

    private void MissionResumed()
    {
        lastTime = Time.time;
        paused = false;
    }

    private void GameExit()
    {
        if ( !paused )
        {
            timePassed += (Time.time - lastTime);
        }
    }

    private void GameResume()
    {
        if ( !paused )
        {
            lastTime = Time.time;
        }
    }

    /// <summary>
    /// Whole seconds, truncated: 24.9 s reports 24.
    /// </summary>
    public override int Remains()
    {
        if (paused) return (int)timePassed;
        return (int)((timePassed + Time.time - lastTime));
    }
}
