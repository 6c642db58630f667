/*
 * Turns this object's collider on unconditionally, and turns it off only when the ninth mission of
 * the first mission set exists and is unlocked.
 */
using UnityEngine;
using UnityHelpers;

public class ColliderToggle : MonoBehaviour {
    
	public void EnableCollider() {
        GetComponent<Collider>().enabled = true;
	}

    public void DisableCollider()
    {
        var baseMission = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets[0].missions[8];
        if(baseMission != null && !baseMission.Locked)
        {
            GetComponent<Collider>().enabled = false;
        }
    }
}
