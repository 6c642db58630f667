/*
 * Extends GearItem with weapon stats backed by five serialized upgrade tables: accuracy, fire
 * rate, clip capacity, cooldown and zoom. A stat's current value is the table entry at the level
 * PersistentDataAccessors.IsItemUpgraded reports, clamped into the table, and weapon power adds
 * each entry's powerIncrease to weaponBasePower. Upgrade prices receive per-level coefficients
 * from UserPreferences the first time a public Upgrades property is read, or when
 * UpdateUpgradesPrices is called. GetParameter turns the same tables into display values,
 * converting accuracy to a 0 to 100 scale and zoom field of view to a magnification.
 */
using UnityEngine;
using System;

public class WeaponItem : GearItem {
	public bool alwaysShowSign;
	public bool noColimator;
	public bool crateOnly;
	public RecoilParameters recoilParameters;
	[SerializeField]
	private GearItemUpgrade[] upgradesAccuracy;
	[SerializeField]
	private GearItemUpgrade[] upgradesFireRate;
	[SerializeField]
	private GearItemUpgrade[] upgradesClipCapacity;
	[SerializeField]
	private GearItemUpgrade[] upgradesCooldown;
	[SerializeField]
	private GearItemUpgrade[] upgradesZoom;
	/// <summary>
	/// Guards the one-time coefficient pass run by the public Upgrades properties.
	/// </summary>
	private bool upgradesPricesUpdated = false;
	public WeaponSkin[] availableSkins;
	public string animationWeaponName;
	public float damage = 1f;
	public int bulletsPerShot = 1;
	public int weaponBasePower = 100;
	public int tier = 1;
	public bool aimModeAvailable = true;
	public float zoomFovMin = 26f;
	public string WeaponBundleName {
		get {
			// Lowercases the item key, e.g. "AK" gives "weapon_ak".
			return "weapon_" + itemKey.ToLower();
		}
	}
	/// <summary>
	/// Returns the first, last or current-level value of the named stat. Negative codes flag bad
	/// input: -200 for an unknown stat, -10 for a null table and -100 for an unhandled getter type.
	/// </summary>
	public float GetParameter(string paramType, WeaponParametersGetterTypes getterType) {
		if (paramType == "accuracy") {
			if (upgradesAccuracy != null) {
				if (getterType == WeaponParametersGetterTypes.min) {
					return AccuracyProcent(upgradesAccuracy[0].theValue);
				}
				else if (getterType == WeaponParametersGetterTypes.max) {
					return AccuracyProcent(upgradesAccuracy[upgradesAccuracy.Length - 1].theValue);
				}
				else if (getterType == WeaponParametersGetterTypes.current) {
					return AccuracyProcent(this.Accuracy);
				}
				else {
					return -100;
				}
			}
			else {
				return -10;
			}
		}
		else if (paramType == "fireRate") {
			if(upgradesFireRate != null) {
				if (getterType == WeaponParametersGetterTypes.min) {
					return upgradesFireRate[0].theValue;
				}
				else if (getterType == WeaponParametersGetterTypes.max) {
					return upgradesFireRate[upgradesFireRate.Length - 1].theValue;
				}
				else if (getterType == WeaponParametersGetterTypes.current) {
					return this.RateOfFire;
				}
				else {
					return -100;
				}
			}
			else {
				return -10;
			}
		}
		else if (paramType == "clipCapacity") {
			if (upgradesClipCapacity != null) {
				if (getterType == WeaponParametersGetterTypes.min) {
					return (upgradesClipCapacity[0].theValue);
				}
				else if (getterType == WeaponParametersGetterTypes.max) {
					return (upgradesClipCapacity[upgradesClipCapacity.Length - 1].theValue);
				}
				else if (getterType == WeaponParametersGetterTypes.current) {
					return this.ClipCapacity;
				}
				else {
					return -100;
				}
			}
			else {
				return -10;
			}
		}
		else if (paramType == "cooldown") {
			if (upgradesCooldown != null) {
				if (getterType == WeaponParametersGetterTypes.min) {
					return (upgradesCooldown[0].theValue);
				}
				else if (getterType == WeaponParametersGetterTypes.max) {
					return (upgradesCooldown[upgradesCooldown.Length - 1].theValue);
				}
				else if (getterType == WeaponParametersGetterTypes.current) {
					return this.Cooldown;
				}
				else {
					return -100;
				}
			}
			else {
				return -10;
			}
		}
		else if (paramType == "zoom") {
			if (upgradesZoom != null) {
				if (getterType == WeaponParametersGetterTypes.min) {
					return (FovToZoomRounded(upgradesZoom[0].theValue));
				}
				else if (getterType == WeaponParametersGetterTypes.max) {
					return (FovToZoomRounded(upgradesZoom[upgradesZoom.Length - 1].theValue));
				}
				else if (getterType == WeaponParametersGetterTypes.current) {
					return (FovToZoomRounded(this.ZoomFovMax));
				}
				else {
					return -100;
				}
			}
			else {
				return -10;
			}
		}
		else {
			return -200;
		}
	}
	
	/// <summary>
	/// Goes through the public properties, so the returned tables already carry price coefficients;
	/// unknown names log an error and return null.
	/// </summary>
	public GearItemUpgrade[] GetSpecificUpgrade(string whatUpgrade) {
		switch (whatUpgrade) {
		case "clipCapacity":
			return this.UpgradesClipCapacity;
		case "accuracy":
			return this.UpgradesAccuracy;
		case "fireRate":
			return this.UpgradesFireRate;
		case "zoom":
			return this.UpgradesZoom;
		case "cooldown":
			return this.UpgradesCooldown;
		default:
			UnityEngine.Debug.LogError("Incorrect string: " + whatUpgrade);
			return null;
		}
	}
	
	/// <summary>
	/// Each public table property applies price coefficients once before handing out its table.
	/// </summary>
	public GearItemUpgrade[] UpgradesAccuracy {
		get {
			if (!upgradesPricesUpdated) {
				UpdateUpgradesPrices();
			}
			return upgradesAccuracy;
		}
	}
	
	public GearItemUpgrade[] UpgradesFireRate {
		get {
			if (!upgradesPricesUpdated) {
				UpdateUpgradesPrices();
			}
			return upgradesFireRate;
		}
	}
	
	public GearItemUpgrade[] UpgradesClipCapacity {
		get {
			if (!upgradesPricesUpdated) {
				UpdateUpgradesPrices();
			}
			return upgradesClipCapacity;
		}
	}
	
	public GearItemUpgrade[] UpgradesCooldown {
		get {
			if (!upgradesPricesUpdated) {
				UpdateUpgradesPrices();
			}
			return upgradesCooldown;
		}
	}
	
	public GearItemUpgrade[] UpgradesZoom {
		get {
			if (!upgradesPricesUpdated) {
				UpdateUpgradesPrices();
			}
			return upgradesZoom;
		}
	}

	/// <summary>
	/// Zoom upgrades may be absent, so that table is only processed when present; the flag then
	/// stops further passes.
	/// </summary>
	public void UpdateUpgradesPrices() {
		SetUpgradesPrices(upgradesAccuracy);
		SetUpgradesPrices(upgradesFireRate);
		SetUpgradesPrices(upgradesClipCapacity);
		SetUpgradesPrices(upgradesCooldown);
		if(upgradesZoom!=null) {
			SetUpgradesPrices(upgradesZoom);
		}
		upgradesPricesUpdated = true;
	}
	
	/// <summary>
	/// The next level is the saved level + 1. int.MaxValue means already maxed or unknown stat, and
	/// works as an unaffordable price. Every stat goes through the getter that applies
	/// coefficients.
	/// </summary>
	public int GetNextUpgradePrice(string statName) {
		GearItemUpgrade[] upgrades = null;
		int currUpgradeLevel;
		// Index of the next level: one past the value stored for this stat.
		currUpgradeLevel = PersistentDataAccessors.IsItemUpgraded(this, statName) + 1;
		if (statName == "accuracy") {
			upgrades = this.UpgradesAccuracy;
		}
		else if (statName == "clipCapacity") {
			upgrades = this.UpgradesClipCapacity;
		}
		else if (statName == "fireRate") {
			upgrades = this.UpgradesFireRate;
		}
		else if(statName == "cooldown") {
			upgrades = this.UpgradesCooldown;
		}
		else if(statName == "zoom") {
			upgrades = this.UpgradesZoom;
		}
		// For a four-entry table and stored level 1, entry 2's price is returned; stored level 3
		// gives index 4, outside the table, so int.MaxValue.
		if (upgrades != null && currUpgradeLevel>=0 && currUpgradeLevel<upgrades.Length) {
			return upgrades[currUpgradeLevel].Price;
		}
		else {
			return int.MaxValue;
		}
	}

	public bool AreUpgradesPricesUpdated() {
		return upgradesPricesUpdated;
	}

	/// <summary>
	/// Entry 0 is skipped; each later entry gets the coefficient for its own index, so entry 1 uses
	/// GetWeaponUpgradePriceCoefficient(1).
	/// </summary>
	private void SetUpgradesPrices(GearItemUpgrade[] upgrades) {
		if (upgrades.Length > 1) {
			for (int u = 1; u < upgrades.Length; u++) {
				upgrades[u].PriceCoefficient = UserPreferences.GetWeaponUpgradePriceCoefficient(u);
			}
		}
	}
	
	/// <summary>
	/// Converts field of view to magnification as 45 / fov and rounds to the nearest half; fov 26
	/// gives 1.73, doubled 3.46, rounded 3, halved 1.5.
	/// </summary>
	public static float FovToZoomRounded(float fov) {
		return (float)System.Math.Round((double)((45f / fov)*2f), MidpointRounding.AwayFromZero) / 2f;
	}
	
	public static float FovToZoom(float fov) {
		return (45f / fov);
	}
	
	/// <summary>
	/// A single zoom entry counts as having no zoom upgrades.
	/// </summary>
	public bool HasZoomUpgrades {
		get {
			return upgradesZoom != null && upgradesZoom.Length > 1;
		}
	}

	public string defaultSkinMaterialName {
		get {
			// Uses the first skin that passes Unity's object truth test, or an empty string when
			// none does.
			foreach (WeaponSkin skin in availableSkins) {
				if (skin) {
					return skin.inGameMaterialName;
				}
			}
			return string.Empty;
		}
	}

	public string defaultSkinSpriteName {
		get {
			foreach (WeaponSkin skin in availableSkins) {
				if (skin) {
					return skin.iconTextureName;
				}
			}
			return string.Empty;
		}
	}

	public float Accuracy {
		get {
			int upgraded = PersistentDataAccessors.IsItemUpgraded(this, "accuracy");
			
			// Clamps the stored level into the table, so level 5 on a three-entry table reads
			// entry 2 and a negative level reads entry 0; an empty table falls back to 80.
			return (upgradesAccuracy.Length > 0 ? upgradesAccuracy[Mathf.Clamp(upgraded, 0, upgradesAccuracy.Length - 1)].theValue : 80f);
		}
	}
	
	//Converts from internal vaules to user friendly 0..100 scale:
	public float AccuracyProcent(float acc){
		// Non-sniper weapons scale by recoil sight size and minimum accuracy; sniper rifles map
		// acc 0.75 to 100 and 1.0 to 85, dropping 15 per 0.25. Both results are clamped to 0..100.
		if(category!=GearItem.GearItemCategory.SNIPER_RIFLE){
			return Mathf.Clamp(  (100f - recoilParameters.sightMinSize ) * (recoilParameters.accuracyMin/100f ) * (2-acc) + 26f , 0f, 100f);
		}
		else{
			return Mathf.Clamp( 100 - 15*((acc-0.75f)/0.25f), 0f, 100f);
		}
		
	}

	
	public int ClipCapacity {
		get {
			int upgraded = PersistentDataAccessors.IsItemUpgraded(this, "clipCapacity");
			
			// Same clamped lookup as Accuracy, truncated to int, defaulting to 10 with an empty
			// table.
			return (upgradesClipCapacity.Length > 0 ? (int)upgradesClipCapacity[Mathf.Clamp(upgraded, 0, upgradesClipCapacity.Length - 1)].theValue : 10);
		}
	}

	public float RateOfFire {
		get {
			int upgraded = PersistentDataAccessors.IsItemUpgraded(this, "fireRate");
			
			return (upgradesFireRate.Length > 0 ? upgradesFireRate[Mathf.Clamp(upgraded, 0, upgradesFireRate.Length - 1)].theValue : 5f);
		}
	}
	
	public float Cooldown {
		get {
			int upgraded = PersistentDataAccessors.IsItemUpgraded(this, "cooldown");
			
			return (upgradesCooldown.Length > 0 ? upgradesCooldown[Mathf.Clamp(upgraded, 0, upgradesCooldown.Length - 1)].theValue : 10f);
		}
	}

	public float ZoomFovMax {
		get {
			// Without zoom entries the weapon's own zoomFovMin is returned.
			if (upgradesZoom == null || upgradesZoom.Length == 0) {
				return zoomFovMin;
			}
			int upgraded = PersistentDataAccessors.IsItemUpgraded(this, "zoom");
			
			return (upgradesZoom.Length > 0 ? upgradesZoom[Mathf.Clamp(upgraded, 0, upgradesZoom.Length - 1)].theValue : zoomFovMin);
		}
	}
	
	/// <summary>
	/// Sum of weaponBasePower and the powerIncrease at each stat's current clamped level; e.g. base
	/// 100 with accuracy +5, fire rate +3 and no other increases gives 108. Zoom counts only when
	/// HasZoomUpgrades.
	/// </summary>
	public int WeaponPower {
		get {
			int upgradedAccuracy = PersistentDataAccessors.IsItemUpgraded(this, "accuracy");
			int upgradedFireRate = PersistentDataAccessors.IsItemUpgraded(this, "fireRate");
			int upgradedClipCapacity = PersistentDataAccessors.IsItemUpgraded(this, "clipCapacity");
			int upgradedCooldown = PersistentDataAccessors.IsItemUpgraded(this, "cooldown");
			int powerIncreaseAccuracy = upgradesAccuracy.Length > 0 ? upgradesAccuracy[Mathf.Clamp(upgradedAccuracy, 0,  upgradesAccuracy.Length - 1)].powerIncrease : 0; //Return value of 0 means that weaponitem doesn't have upgrades for the value.
			int powerIncreaseFireRate = upgradesFireRate.Length > 0 ? upgradesFireRate[Mathf.Clamp(upgradedFireRate, 0, upgradesFireRate.Length - 1)].powerIncrease : 0;
			int powerIncreaseClipCapacity = upgradesClipCapacity.Length > 0 ? upgradesClipCapacity[Mathf.Clamp(upgradedClipCapacity, 0, upgradesClipCapacity.Length - 1)].powerIncrease : 0;
			int powerIncreaseCooldown = upgradesCooldown.Length > 0 ? upgradesCooldown[Mathf.Clamp(upgradedCooldown, 0, upgradesCooldown.Length - 1)].powerIncrease : 0;
			int powerIncreaseZoom = 0;
			if (HasZoomUpgrades) {
				int upgradedZoom = PersistentDataAccessors.IsItemUpgraded(this, "zoom");
				powerIncreaseZoom = upgradesZoom[Mathf.Clamp(upgradedZoom, 0, upgradesZoom.Length - 1)].powerIncrease;
			}
			
			return weaponBasePower + powerIncreaseAccuracy + powerIncreaseFireRate + powerIncreaseClipCapacity + powerIncreaseCooldown + powerIncreaseZoom;
		}
	}
	
	/// <summary>
	/// Same sum using the last entry of every table, that is with all stats fully upgraded.
	/// </summary>
	public int MaxWeaponPower {
		get {
			int powerIncreaseAccuracy = upgradesAccuracy.Length > 0 ? upgradesAccuracy[upgradesAccuracy.Length - 1].powerIncrease : 0; //Return value of 0 means that weaponitem doesn't have upgrades for the value.
			int powerIncreaseFireRate = upgradesFireRate.Length > 0 ? upgradesFireRate[upgradesFireRate.Length - 1].powerIncrease : 0;
			int powerIncreaseClipCapacity = upgradesClipCapacity.Length > 0 ? upgradesClipCapacity[upgradesClipCapacity.Length - 1].powerIncrease : 0;
			int powerIncreaseCooldown = upgradesCooldown.Length > 0 ? upgradesCooldown[upgradesCooldown.Length - 1].powerIncrease : 0;
			int powerIncreaseZoom = 0;
			if (HasZoomUpgrades) {
				powerIncreaseZoom = upgradesZoom[upgradesZoom.Length - 1].powerIncrease;
			}
			
			return weaponBasePower + powerIncreaseAccuracy + powerIncreaseFireRate + powerIncreaseClipCapacity + powerIncreaseCooldown + powerIncreaseZoom;
		}
	}

	/// <summary>
	/// True as soon as any stat's stored level is below its table's last index; zoom is checked
	/// only when HasZoomUpgrades.
	/// </summary>
	public bool CouldBeUpgraded {
		get {
			int upgradedAccuracy = PersistentDataAccessors.IsItemUpgraded(this, "accuracy");
			if (upgradesAccuracy.Length > 0 && (upgradesAccuracy.Length - 1) > upgradedAccuracy) {
				return true;
			}
			int upgradedFireRate = PersistentDataAccessors.IsItemUpgraded(this, "fireRate");
			if (upgradesFireRate.Length > 0 && (upgradesFireRate.Length - 1) > upgradedFireRate) {
				return true;
			}
			int upgradedClipCapacity = PersistentDataAccessors.IsItemUpgraded(this, "clipCapacity");
			if (upgradesClipCapacity.Length > 0 && (upgradesClipCapacity.Length - 1) > upgradedClipCapacity) {
				return true;
			}
			int upgradedCooldown = PersistentDataAccessors.IsItemUpgraded(this, "cooldown");
			if (upgradesCooldown.Length > 0 && (upgradesCooldown.Length - 1) > upgradedCooldown) {
				return true;
			}
			if (HasZoomUpgrades) {
				int upgradedZoom = PersistentDataAccessors.IsItemUpgraded(this, "zoom");
				if (upgradesZoom.Length > 0 && (upgradesZoom.Length - 1) > upgradedZoom) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Linear search by uniqueKey; returns null when no skin matches.
	/// </summary>
	public WeaponSkin GetSkinWithId(string key) {
		foreach (WeaponSkin weaponSkin in availableSkins) {
			if (weaponSkin.uniqueKey == key) {
				return weaponSkin;
			}
		}
		return null;
	}

}
