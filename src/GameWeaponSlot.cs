/*
 * Drives one weapon slot of the in-game HUD: it writes the ammo count, shows the single icon
 * matching the item key in use for a slot, and dims or restores the slot through its UIWidget
 * alpha.
 */
using UnityEngine;

[System.Serializable]
public class GameObjectDictionary {

	public string key;
	public GameObject gameObject;

}

public class GameWeaponSlot : MonoBehaviour {

	public UILabelExt ammoCounter;
	public GameObject weaponIcons;

    private UIWidget widget;

    void Awake()
    {
        widget = GetComponent<UIWidget>();
    }

	public void SetAmmoCounter(int count)
    {
        ammoCounter.text = count.ToString ();
	}

	/// <summary>
	/// Starts from the item equipped in the slot; a weapon trial replaces it only for the "weapon"
	/// slot, while a sniper mission replaces it for every slot.
	/// </summary>
	public void SetWeaponIcon(string slot)
    {
		string current = PersistentDataAccessors.GetEquippedItemInSlot (slot);
		if (slot == "weapon" && UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.weaponTrial) {
			current = EquipmentManager.TrialWeapon.itemKey;
		}
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType ==
            ChallengeMission.Type.sniper) {
			current = EquipmentManager.Instance.CurrentSniperRifle().itemKey;
		}
		GameObject[] weaponsByArray = weaponIcons.GetComponent<BehaviorArray> ().array;
		// Icons are matched by GameObject name, so each icon must be named exactly like an item
		// key; when none matches, all icons end up hidden.
		foreach (GameObject go in weaponsByArray) {
			go.SetActive (go.name == current);
		}
		NGUIHelpers.RefreshPanelForGameObject(weaponIcons);
	}

	public void FadeIn()
    {
		if (widget != null)
        {
			widget.alpha = 1f;
		}
	}

	/// <summary>
	/// Dims to 70% opacity rather than hiding; nothing happens if the object has no UIWidget.
	/// </summary>
	public void FadeOut()
    {
		if (widget != null)
        {
            widget.alpha = 0.7f;
		}
	}
}
