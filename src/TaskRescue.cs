/*
 * Adds one to progress for each "TaskRescueEvent" and completes the task when the target count is
 * reached.
 */
using System;
using UnityEngine;

[Serializable]
public class TaskRescue : TaskWithAmount
{
    #region data declarations
    #endregion //data declarations

    #region Abstract implementation
    protected override void RegisterTaskEvent()
    {
        Evt.Register("TaskRescueEvent", HandleTaskRescueEvent);
    }

    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister("TaskRescueEvent", HandleTaskRescueEvent);
    }
    #endregion

    private void HandleTaskRescueEvent()
    {
        HandleTaskEvent();
    }
}
