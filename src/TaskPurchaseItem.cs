/*
 * Counts "itemHasBeenPurchased" events for the configured item toward the target.
 */
using UnityEngine;

[System.Serializable]
public class TaskPurchaseItem : TaskWithAmount
{
    #region data declarations
    [SerializeField]
    public GearItem item;
    #endregion //data declarations
    #region Abstract implementation
    protected override void RegisterTaskEvent()
    {
        Evt<GearItem>.Register( "itemHasBeenPurchased", Handle );	
    }

    protected override void UnregisterTaskEvent()
    {
        Evt<GearItem>.Unregister( "itemHasBeenPurchased", Handle );	
    }
    #endregion
    private void Handle(GearItem purchased )
    {
        // Only the configured item counts; unlike TaskConsumeItem, there is no any-item case.
        if( purchased == item)
            HandleTaskEvent();
    }
}
