/*
 * Adds event values to the progress, keeping fractions between events so small float values still
 * add up.
 */
using System;
using UnityEngine;


[Serializable]
public class TaskReachValue : TaskWithAmount
{
    #region data declarations
    [SerializeField]
    public string eventName = "aValueChanged";
    /// <summary>
    /// Holds the fractional remainder carried to the next event.
    /// </summary>
    private float buffer = 0;
    #endregion //data declarations
    #region Abstract implementation
    protected override void RegisterTaskEvent()
    {
        Evt<int>.Register(eventName, HandleInt);
        Evt<float>.Register(eventName, HandleFloat);
    }

    protected override void UnregisterTaskEvent()
    {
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
        SetReachedValue(data);
    }

    /// <summary>
    /// Example: 0.4 sent three times gives a buffer of 0.4, then 0.8, then 1.2, which adds 1 and
    /// keeps 0.2. Negative values only lower the buffer: -0.5 followed by 1.0 leaves 0.5 and adds
    /// nothing.
    /// </summary>
    protected void SetReachedValue(float data)
    {
        buffer += data;
        int intBuffer = Mathf.FloorToInt(buffer);

        if (intBuffer > 0)
        {
            buffer -= intBuffer;

            SetAmount(GetAmount() + intBuffer);

            if (CheckAmountComplete())
            {
                SetIsDone();
            }
        }
    }
}
