/*
 * Plays a sound whenever the UserBuyItem or UserUpgradeItem events fire while the object is
 * enabled. A clip paired by index with the item's localized name wins; otherwise weapons get their
 * own buy or upgrade clip if one is set, and everything else gets the default.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections.Generic;

public class SpecificBuySounds : MonoBehaviour {

	public List<string> specialSoundsGearNames;
	public List<AudioClip> specialSoundsClips;

	public AudioClip weaponBuySound;
	public AudioClip weaponUpgradeSound;

	public AudioClip defaultSound;
	
	void Start() {

	}

	void OnEnable() {

		EvtBase<EvtDelegate<GearItem, string>>.Register("UserBuyItem", HandleBuy);
		EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Register("UserUpgradeItem", HandleUpgrade);
	}
	
	void OnDisable() {
		EvtBase<EvtDelegate<GearItem, string>>.Unregister("UserBuyItem", HandleBuy);
		EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Unregister("UserUpgradeItem", HandleUpgrade);
	}

	void HandleUpgrade(GearItem item, string statName, GearItemUpgrade upgrade, int upgradeLevel) {

		// Matching is on the localized name, so the special names must be in the current language.
		if (!PlaySpecialSound(item.LocalizedName)) {
			if ((weaponUpgradeSound != null) && (item is WeaponItem)) {
				PlaySound(weaponUpgradeSound);
			} else {
				PlaySound(defaultSound);
			}
		}

	}

	void HandleBuy(GearItem item, string transactionSource) {

		if (!PlaySpecialSound(item.LocalizedName)) {
			if ((weaponBuySound != null) && (item is WeaponItem)) {
				PlaySound(weaponBuySound);
			} else {
				PlaySound(defaultSound);
			}
		}
	}

	/// <summary>
	/// Finds gearName's index in specialSoundsGearNames and plays the clip at the same index in
	/// specialSoundsClips. An unmatched name leaves i equal to the name count: with names A and B,
	/// an unknown name gives i = 2, which plays a third clip if there is one and returns false if
	/// there are only two.
	/// </summary>
	bool PlaySpecialSound(string gearName) {

		int i = 0;
		foreach(string name in specialSoundsGearNames) {
			if (name == gearName) {
				break;
			}
			i++;
		}

		if (i < specialSoundsClips.Count) {
			PlaySound(specialSoundsClips[i]);
			return true;
		}

		return false;
	}

	void PlaySound(AudioClip clip) {
		AudioSource source = this.gameObject.SafeComponent<AudioSource>();
		// PlayOneShot lets several purchase sounds overlap on the one source.
		source.PlayOneShot(clip);
	}	                                      
}
