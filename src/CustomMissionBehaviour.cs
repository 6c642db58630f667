/*
 * Base class for per-mission scripts. Subclasses implement the initialize and destroy pair, track
 * event registration in a flag, and can end the mission.
 */
using UnityEngine;

public abstract class CustomMissionBehaviour : MonoBehaviour
{
    protected bool _eventsRegistered = false;

    public abstract void InitializeBehaviour();
    public abstract void DestroyBehaviour();

    protected virtual void RegisterEvents()
    {
        _eventsRegistered = true;
    }

    protected virtual void UnregisterEvents()
    {
        _eventsRegistered = false;
    }

    /// <summary>
    /// Marks the main task done and set to finish immediately, then dispatches the event, so
    /// listeners see the finished task.
    /// </summary>
    protected virtual void FinishMission()
    {
        UnityHelpers.MonoSingleton<ChallengeBalance>.instance.mainTask.SetAsDone();
        UnityHelpers.MonoSingleton<ChallengeBalance>.instance.mainTask.finishImmediately = true;
        Evt.Dispatch("ChallengeTaskFinished");
    }

}
