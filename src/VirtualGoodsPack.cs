/*
 * Describes a purchasable bundle of soft and hard currency, gears and weapon skins, with a display
 * name that falls back to the contents and a cached checksum string. Setters for fields that feed
 * the checksum mark it dirty so the next Checksum read rebuilds it. Static Save, LoadSaved and
 * RemoveSave persist a pack under keys derived from one caller key; gears and skins are stored as
 * comma-separated identifiers and resolved back through EquipmentManager on load. Special offer
 * and best value strings are not persisted.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// defines what is to be given/taken by the purchase
[System.Serializable]
public class VirtualGoodsPack
{
	/// <summary>
	/// Every stored key is KEY_BASE plus the caller key, and each field appends its own suffix; for
	/// key "pack1" soft currency lives under "VGP_pack1_SC" while "VGP_pack1" alone marks that the
	/// pack exists.
	/// </summary>
	private const string KEY_BASE = "VGP_";
	private const string SOFT_CURRENCY_KEY = "_SC";
	private const string HARD_CURRENCY_KEY = "_HC";
	private const string GEARS_KEY = "_G";
	private const string SKINS_KEY = "_S";
	private const string PACK_NAME_KEY = "_PN";
	private const string CUSTOM_ICON_PATH_KEY = "_CI";
	private const string IDS_SEPARATOR = ",";
	private const string SPECIAL_OFFER = "_SO";
	private const string BEST_VALUE = "_BV";

	[SerializeField]
	private float _softCurrency = 0;
	[SerializeField]
	private float _hardCurrency = 0;
	[SerializeField]
	private GearItem[] _gears = new GearItem[]{};
	[SerializeField]
	private WeaponSkin[] _skins = new WeaponSkin[]{};
	[SerializeField]
	private string _specialOffer = string.Empty;
	[SerializeField]
	private string _bestValue = string.Empty;
	[SerializeField]
	private string _packName = string.Empty;
	[SerializeField]
	private string _customIconPath = string.Empty;
	
	/// <summary>
	/// Set by every setter whose field appears in Checksum; SpecialOffer, BestValue and
	/// CustomIconPath are not part of it and leave the flag alone.
	/// </summary>
	private bool _checksumDirty = false;
	private string _checksum = string.Empty;
	public float SoftCurrency {
		get {
			return _softCurrency;
		}
		
		set {
			_softCurrency = value;
			_checksumDirty = true;
		}
	}
	
	public float HardCurrency {
		get {
			return _hardCurrency;
		}
		
		set {
			_hardCurrency = value;
			_checksumDirty = true;
		}
	}
	
	public GearItem[] Gears {
		get {
			return _gears;
		}
		
		set {
			_gears = value;
			_checksumDirty = true;
		}
	}
	
	public WeaponSkin[] Skins {
		get {
			return _skins;
		}
		
		set {
			_skins = value;
			_checksumDirty = true;
		}
	}
	
	public string SpecialOffer {
		get {
			return _specialOffer;
		}
		
		set {
			_specialOffer = value;
		}
	}
	
	public string BestValue {
		get {
			return _bestValue;
		}
		
		set {
			_bestValue = value;
		}
	}
	
	public string PackName {
		get {
			// The explicit name wins; otherwise the first gear, then the first skin, then
			// localized currency names describe the pack, and an empty string comes back when
			// nothing is present.
			if (_packName != string.Empty) {
				return _packName;
			}
			else if (_gears.Length > 0) {
				return _gears[0].LocalizedName;
			}
			else if (_skins.Length > 0) {
				return _skins[0].displayName;
			}
			else if (_softCurrency > 0 && _hardCurrency > 0) {
				return Localization.Get("coins") + " & " + Localization.Get("eagles");
			}
			else if (_hardCurrency > 0) {
				return Localization.Get("eagles");
			}
			else if (_softCurrency > 0) {
				return Localization.Get("coins");
			}
			return string.Empty;
		}
		
		set {
			_packName = value;
			_checksumDirty = true;
		}
	}
	
	public string CustomIconPath {
		get {
			return _customIconPath;
		}
		
		set {
			_customIconPath = value;
		}
	}
	
	public string Checksum {
		get {
			// Rebuilt from the raw pack name, both currencies and every gear and skin key in
			// order; e.g. no name, 100 soft, 5 hard and gear "g1" gives "1005g1".
			if (_checksum == string.Empty || _checksumDirty) {
				_checksum = _packName + _softCurrency.ToString() + _hardCurrency.ToString();
				for (int i = 0; i < _gears.Length; i++) {
					_checksum += _gears[i].itemKey;
				}
				for (int i = 0; i < _skins.Length; i++) {
					_checksum += _skins[i].uniqueKey;
				}
				_checksumDirty = false;
			}
			return _checksum;
		}
	}
	
	/// <summary>
	/// Shallow copy: the gear and skin arrays are shared with the original, and the copy computes
	/// its own checksum on first read.
	/// </summary>
	public VirtualGoodsPack Clone()
	{
		VirtualGoodsPack result = new VirtualGoodsPack();
		result._softCurrency = _softCurrency;
		result._hardCurrency = _hardCurrency;
		result._gears = _gears;
		result._skins = _skins;
		result._specialOffer = _specialOffer;
		result._bestValue = _bestValue;
		result._packName = _packName;
		result._customIconPath = _customIconPath;
		return result;
	}
	
	/// <summary>
	/// True when both currencies match exactly and every gear in this pack has a gear with the same
	/// itemKey in the other pack; skins, names and extra gears in the other pack are not compared,
	/// and null gives false.
	/// </summary>
	public bool AreGoodsTheSame(VirtualGoodsPack goodsToCompare)
	{
		if (goodsToCompare == null)
			return false;
		
		if (goodsToCompare.SoftCurrency != SoftCurrency || goodsToCompare.HardCurrency != HardCurrency)
			return false;
		if (Gears.Length > 0) {
			foreach (GearItem gear in Gears) {
				// Stays true while no gear with this itemKey has been found in the other pack,
				// which makes the packs differ.
				bool isTheSame = true;
				foreach (GearItem gear2 in goodsToCompare.Gears) {
					if (gear.itemKey == gear2.itemKey) {
						isTheSame = false;
						break;
					}
				}
				if (isTheSame) {
					return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Matches by itemKey rather than by reference.
	/// </summary>
	public bool Contains(GearItem gear) {
		foreach(GearItem g in _gears) {
			if(g.itemKey == gear.itemKey) {
				return true;
			}
		}
		return false;
	}
	
	
	/// <summary>
	/// Deletes the marker and every suffixed field, but only when the marker exists, then flushes
	/// the store.
	/// </summary>
	public static void RemoveSave(string key)
	{
		key = KEY_BASE + key;
		if (Galnovia.PersistentData.HasKey(key)) {
			Galnovia.PersistentData.DeleteKey(key);
			Galnovia.PersistentData.DeleteKey(key + SOFT_CURRENCY_KEY);
			Galnovia.PersistentData.DeleteKey(key + HARD_CURRENCY_KEY);
			Galnovia.PersistentData.DeleteKey(key + GEARS_KEY);
			Galnovia.PersistentData.DeleteKey(key + SKINS_KEY);
			Galnovia.PersistentData.DeleteKey(key + PACK_NAME_KEY);
			Galnovia.PersistentData.DeleteKey(key + CUSTOM_ICON_PATH_KEY);
			Galnovia.PersistentData.Save();
		}
	}

	public static void Save(VirtualGoodsPack goods, string key) {
		if (goods == null) {
			DDebug.LogError("Attempt to save null virtual goods pack with key : " + key);
			return;
		}
		// Clears any previous save first, so fields left at zero or empty in the new pack don't
		// keep old values.
		if (Galnovia.PersistentData.HasKey(KEY_BASE + key)) {
			RemoveSave(key);	
		}
		key = KEY_BASE + key;
		// The marker stores the key itself; LoadSaved only checks that it exists.
		Galnovia.PersistentData.SetString(key, key);
		// Zero, negative and empty values are not written, so LoadSaved reads them back as its
		// defaults.
		if (goods._softCurrency > 0) {
			Galnovia.PersistentData.SetFloat(key + SOFT_CURRENCY_KEY, goods._softCurrency);
		}
		if (goods._hardCurrency > 0) {
			Galnovia.PersistentData.SetFloat(key + HARD_CURRENCY_KEY, goods._hardCurrency);
		}
		if (goods._packName != string.Empty) {
			Galnovia.PersistentData.SetString(key + PACK_NAME_KEY, goods._packName);
		}
		if (goods._customIconPath != string.Empty) {
			Galnovia.PersistentData.SetString(key + CUSTOM_ICON_PATH_KEY, goods._customIconPath);
		}
		if (goods._gears.Length > 0) {
			string gearKeys = string.Empty;
			for (int i = 0; i < goods._gears.Length; i++) {
				// Joins identifiers with IDS_SEPARATOR and no trailing separator, e.g. keys "a"
				// and "b" become "a,b".
				gearKeys += ((i > 0) ? IDS_SEPARATOR : string.Empty) + goods._gears[i].itemKey;
			}
			Galnovia.PersistentData.SetString(key + GEARS_KEY, gearKeys);
		}
		if (goods._skins.Length > 0) {
			string skinKeys = string.Empty;
			for (int i = 0; i < goods._skins.Length; i++) {
				skinKeys += ((i > 0) ? IDS_SEPARATOR : string.Empty) + goods._skins[i].uniqueKey;
			}
			Galnovia.PersistentData.SetString(key + SKINS_KEY, skinKeys);
		}
		Galnovia.PersistentData.Save();
	}

	/// <summary>
	/// Returns null when no marker exists; otherwise a new pack built from the stored fields, with
	/// gears and skins looked up by key among EquipmentManager's available gears and their skins.
	/// </summary>
	public static VirtualGoodsPack LoadSaved(string key)
	{
		key = KEY_BASE + key;
		if (!Galnovia.PersistentData.HasKey(key)) {
			return null;
		}
		VirtualGoodsPack vgp = new VirtualGoodsPack();
		vgp._softCurrency = Galnovia.PersistentData.GetFloat(key + SOFT_CURRENCY_KEY, 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		vgp._hardCurrency = Galnovia.PersistentData.GetFloat(key + HARD_CURRENCY_KEY, 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		vgp._packName = Galnovia.PersistentData.GetString(key + PACK_NAME_KEY, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
		vgp._customIconPath = Galnovia.PersistentData.GetString(key + CUSTOM_ICON_PATH_KEY, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);

		string gearKeysString = Galnovia.PersistentData.GetString(key + GEARS_KEY, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
		string skinKeysString = Galnovia.PersistentData.GetString(key + SKINS_KEY, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
		
		// Empty entries are dropped, so a missing value or stray separators yield no keys.
		List<string> gearKeysList = (gearKeysString != string.Empty) ? new List<string>(gearKeysString.Split(new string[] { IDS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries)) : new List<string>();
		List<string> skinKeysList = (skinKeysString != string.Empty) ? new List<string>(skinKeysString.Split(new string[] { IDS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries)) : new List<string>();

		// Skins are only reachable through the availableSkins of WeaponItem gears, so any skin key
		// forces the full gear scan even when no gears were saved.
		bool weaponLookupRequired = skinKeysList.Count > 0;
		
		List<GearItem> loadedGears = new List<GearItem>();
		List<WeaponSkin> loadedSkins = new List<WeaponSkin>();
		// Without an EquipmentManager instance the error is logged and the pack keeps empty gear
		// and skin arrays.
		if (gearKeysList.Count > 0 || weaponLookupRequired) {
			if (EquipmentManager.Instance) {
				List<GearItem> avaliableGears = EquipmentManager.Instance.GetAllAvailableGears();
				int numGears = avaliableGears.Count;
				for (int i = 0; i < numGears; i++) {
					GearItem gear = avaliableGears[i];
					if (gearKeysList.Contains(gear.itemKey)) {
						loadedGears.Add(gear);
					}
					if (weaponLookupRequired && gear is WeaponItem) {
						WeaponItem weapon = (gear as WeaponItem);
						for (int j = 0; j < weapon.availableSkins.Length; j++) {
							if (skinKeysList.Contains(weapon.availableSkins[j].uniqueKey)) {
								loadedSkins.Add(weapon.availableSkins[j]);
							}
						}
					}
				}

				// More matches than saved keys means several available gears share a key; walking
				// backwards keeps the last match of each key and drops the rest. With saved "a"
				// and gears a1, a2 both keyed "a", a2 consumes the key and a1 is removed.
				if (gearKeysList.Count < loadedGears.Count) {
					for (int i = loadedGears.Count-1; i > -1; i--) {
						if (gearKeysList.Contains(loadedGears[i].itemKey)) {
							gearKeysList.Remove(loadedGears[i].itemKey);
						}
						else {
							DDebug.LogError("There are gears of same itemKey : \"" + loadedGears[i].itemKey + "\" in gear collection");
							loadedGears.RemoveAt(i);
						}
					}
				}
				else if (gearKeysList.Count > loadedGears.Count){
					for (int i = 0; i < gearKeysList.Count; i++) {
						bool found = false;
						for (int j = 0; j < loadedGears.Count; j++) {
							if (loadedGears[j].itemKey == gearKeysList[i]) {
								found = true;
								break;
							}
						}
						if (!found) {
							DDebug.LogError("Saved gear \"" + gearKeysList[i] + "\" couldnt be found any more");
						}
					}
				}
				
				// Same duplicate and missing checks as for gears, applied to skins by uniqueKey.
				if (skinKeysList.Count < loadedSkins.Count) {
					for (int i = loadedSkins.Count-1; i > -1; i--) {
						if (skinKeysList.Contains(loadedSkins[i].uniqueKey)) {
							skinKeysList.Remove(loadedSkins[i].uniqueKey);
						}
						else {
							DDebug.LogError("There are skins of same uniqueKey : \"" + loadedSkins[i].uniqueKey + "\" in gear collection");
							loadedSkins.RemoveAt(i);
						}
					}
				}
				else if (skinKeysList.Count > loadedSkins.Count){
					for (int i = 0; i < skinKeysList.Count; i++) {
						bool found = false;
						for (int j = 0; j < loadedSkins.Count; j++) {
							if (loadedSkins[j].uniqueKey == skinKeysList[i]) {
								found = true;
								break;
							}
						}
						if (!found) {
							DDebug.LogError("Saved skin \"" + skinKeysList[i] + "\" couldnt be found any more");
						}
					}
				}
			}
			else {
				DDebug.LogError("Attempt to load saved gears but EquipmentManager is not initialized yet");
			}
		}
		// Arrays are replaced only when something was found; otherwise the empty arrays from the
		// field initializers remain.
		if (loadedGears.Count > 0) {
			vgp._gears = loadedGears.ToArray();
		}
		if (weaponLookupRequired && loadedSkins.Count > 0) {
			vgp._skins = loadedSkins.ToArray();
		}
		return vgp;
	}
}
