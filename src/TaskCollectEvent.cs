/*
 * Counts occurrences of one configurable event, accepting it with no payload, an int or a float.
 * Every handler adds to the progress and completes the task once the target is met.
 */
using System;
using UnityEngine;

[Serializable]
public class TaskCollectEvent : TaskWithAmount
{
    #region data declarations
    [SerializeField]
    public string eventName = "eventName";
    #endregion //data declarations

    #region Abstract implementation
    protected override void RegisterTaskEvent()
    {
        Evt.Register(eventName, Handle);
        Evt<int>.Register(eventName, HandleInt);
        Evt<float>.Register(eventName, HandleFloat);
    }

    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister(eventName, Handle);
        Evt<int>.Unregister(eventName, HandleInt);
        Evt<float>.Unregister(eventName, HandleFloat);

    }
    #endregion

    private void HandleInt(int data)
    {
        SetReachedValue(data);
    }

    private void HandleFloat(float data)
    {
        // Floats are rounded per event, so 0.4 sent three times adds nothing; TaskReachValue keeps
        // fractions instead.
        SetReachedValue(Mathf.RoundToInt(data));
    }

    private void Handle()
    {
        // An event with no payload counts as one.
        SetReachedValue(1);
    }

    protected void SetReachedValue(int data)
    {
        SetAmount(GetAmount() + data);
                                   
        if ( CheckAmountComplete() )
        {
            SetIsDone();
        }
    }
}
