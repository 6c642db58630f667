/*
 * Base for tasks that complete after a counted number of events. OnEnter loads or zeroes the count
 * and subscribes through RegisterTaskEvent. OnExit saves the count for persistent tasks and
 * unsubscribes. Subclasses call HandleTaskEvent or set the amount themselves, and the task is done
 * once the count reaches amount.
 */
using System;

[Serializable]
public abstract class TaskWithAmount : Task
{
    #region data declarations
    /// <summary>
    /// Target count. It is not stored in the asset, so it starts at 1 unless OnEnter or Reset
    /// changes it.
    /// </summary>
    [NonSerialized]
    public int amount = 1;
    public int increaseAmount = 1;
    protected int currentAmount;
    [NonSerialized]
    private bool active;
    #endregion //data declarations
	
    #region Abstract methods
    protected abstract void RegisterTaskEvent();
    protected abstract void UnregisterTaskEvent();
    #endregion
	
    #region Abstract implementation
    public override void OnEnter()
    {
        // Guards against subscribing twice.
        if ( active )
            return;

        if ( !challengeTask )
        {
            if (ProgressStatus() == ConfirmStatus.Done)
                return;
        }
        else 
        {
            // A challenge task restarts its target at increaseAmount on every entry.
            amount = increaseAmount;
        }

        if (persistent)
        {
            // Saved progress lives under "amount:" plus key, so key must be set before entering.
            currentAmount = Galnovia.PersistentData.GetInt("amount:" + key, 0, Galnovia.PersistentData.StartTrackMode.notEncrypted);
        }
        else 
        {
            currentAmount = 0;
        }

        // do subscription for event processing
        RegisterTaskEvent();

        active = true;
    }
	
    public override void OnExit()
    {
        if (!active)
            return;

        if (persistent)
        {
            Galnovia.PersistentData.SetInt("amount:" + key, currentAmount, false);
            Galnovia.PersistentData.Save();
        }

        UnregisterTaskEvent();

        active = false;
    }

    public override void SetIsDone()
    {
        // For a normal task, the base calls OnExit first, which saves the reached count; the count
        // is then zeroed in memory only.
        base.SetIsDone();

        SetAmount(0);
    }
    #endregion
	
    #region Functionality wrappers
    protected void HandleTaskEvent()
    {
        IncrmentAmount();

        if (CheckAmountComplete())
        {
            SetIsDone();
        }
    }

    private bool _amountChanged = true;
    private int _cachedAmount = -100;
    public int GetAmount()
    {
        return currentAmount;
    }

    protected void SetAmount(int v)
    {
        currentAmount = v;
    }

    protected void IncrmentAmount()
    {
        SetAmount( GetAmount() + 1 );
    }

    protected bool CheckAmountComplete()
    {
        return GetAmount() >= amount;
    }

    public override int Remains()
    {
        // Example: a target of 5 with 3 counted leaves 2.
        return IsDone() ? 0 : amount - GetAmount();
    }

    public override void Reset(int loop = 0)
    {
        // Each later loop raises the target: amount 3 with increaseAmount 3 becomes 6 on any loop
        // above zero.
        if (loop > 0)
        {
            amount += increaseAmount;
        }

        SetAmount(0);
        base.Reset();
    }

    // not very nice but easy
    public override string ToString()
    {
        // Example output: "- Kill 5 enemies - 3 remains" followed by a newline.
        return "- " + base.ToString() + (IsDone() ? "- done\n" : " - " + ((amount - GetAmount()).ToString()) + " remains\n");
    }
    #endregion
}
