/*
 * Singleton that holds the inspector-assigned rank definitions and mission data for every world,
 * which the weapon reward lookup reads.
 */
using UnityEngine;
using UnityHelpers;

public class PersistentAssets : MonoSingleton<PersistentAssets> {
  
    [Tooltip("Ranks definitions")]
    public RanksDefinition ranks;
    [Tooltip("All missions from all worlds")]
    public AllChallengeMissions allWorldsMissions;
    
    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
