/*
 * Adds one to the task's progress for each "GrenadeHit" event and completes the task when the
 * target count is reached.
 */
using System;
using UnityEngine;

[Serializable]
public class TaskGrenadeHit : TaskWithAmount
{
    #region Abstract implementation
    protected override void RegisterTaskEvent()
    {
        Evt.Register("GrenadeHit", HandleTaskGrenadeHitEvent);
    }

    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister("GrenadeHit", HandleTaskGrenadeHitEvent);
    }
    #endregion

    private void HandleTaskGrenadeHitEvent()
    {
        HandleTaskEvent();
    }
}
