/*
 * Counts "consumeItem" events toward the task's target count.
 */
using UnityEngine;

[System.Serializable]
public class TaskConsumeItem : TaskWithAmount
{
    #region data declarations
    [SerializeField]
    public GearItem item;
    #endregion //data declarations
    #region Abstract implementation
    protected override void RegisterTaskEvent()
    {
        Evt<GearItem>.Register("consumeItem", Handle);	
    }

    protected override void UnregisterTaskEvent()
    {
        Evt<GearItem>.Unregister("consumeItem", Handle);	
    }
    #endregion
    private void Handle(GearItem data)
    {
        // With no item set, any consumed item counts; otherwise only the configured item does.
        if( item == null || data == item)
            HandleTaskEvent();
    }
}
