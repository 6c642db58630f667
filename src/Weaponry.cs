/*
 * Keeps the equipped weapons as parallel arrays indexed by weapon slot. One shared current index
 * picks the entry that each CurrWeapon property returns. The constructor builds the weapon items
 * and a fresh state for each of them. SetWeaponObjects must be called next with the weapon game
 * objects, because the object, sound, bullet source, muzzle effect and special controller arrays
 * are only created there. It matches objects to items by comparing each object's name with the
 * item's key. The index-based methods check indices with IsWeaponIdexValid first.
 */
using UnityEngine;
using System.Collections.Generic;

class Weaponry
{
	#region TAGS
	private const string WEAPON_TAG = "weapon";
	private const string BULLET_SOURCE_TAG = "_bulletSource";
	private const string BULLET_SOURCE_ZOOM_TAG = "_bulletSourceZoom";
	private const string MUZZLE_FX_TAG = "MuzzleFx";
	#endregion
	
	private bool _initialized;
    private int _currWeaponIndex;
    private int _numEquippedWeapons;
	private GameObject[] _equippedWeaponsGOs;
	private WeaponItem[] _equippedWeaponsItems;
	private WeaponObject[] _weaponsObjects;
    private WeaponState[] _weaponsStates;
	private WeaponSoundsSet[] _weaponsSoundsSets;
	private GameObject[] _bulletSources;
	private GameObject[] _bulletSourcesZoom;
	private GameObject[] _muzzleFXes;
	private GameObject[] _muzzleFXesZoom;
	private SpecialWeaponController[] _specialWeaponsControllers;

	
	/// <summary>
	/// currWeaponIndex is stored without a range check. Each state starts with a full clip and a
	/// delay equal to the reciprocal of the rate of fire, e.g. RateOfFire 4 gives shootDelay 0.25.
	/// </summary>
	public Weaponry(List<WeaponItem> weaponItems, int currWeaponIndex)
	{
		_currWeaponIndex = currWeaponIndex;
		_numEquippedWeapons = weaponItems.Count;
		_equippedWeaponsItems = weaponItems.ToArray();
        _weaponsStates = new WeaponState[_numEquippedWeapons];

		WeaponItem item;
		WeaponState state;
		for (int i = 0; i < _numEquippedWeapons; i++)
		{
			item = _equippedWeaponsItems[i];

			state = new WeaponState();
			state.clipBulletsLeft = item.ClipCapacity;
			state.shootDelay = 1f / item.RateOfFire;

			_weaponsStates[i] = state;
		}
	}
	
	public int CurrWeaponIndex
	{
		get { return _currWeaponIndex; }
	}
	
	public WeaponItem[] AllEquippedWeaponItems
	{
		get { return _equippedWeaponsItems; }
	}
	
	public WeaponItem CurrWeaponItem
	{
		get { return _equippedWeaponsItems[_currWeaponIndex]; }
	}

    public WeaponState CurrWeaponState
    {
        get { return _weaponsStates[_currWeaponIndex]; }
    }
	
	public WeaponSoundsSet CurrWeaponSounds
	{
		get { return _weaponsSoundsSets[_currWeaponIndex]; }
	}
	
	public GameObject CurrWeaponBulletSource
	{
		get { return _bulletSources[_currWeaponIndex]; }
	}
	
	public GameObject CurrWeaponBulletSourceZoom
	{
		get { return _bulletSourcesZoom[_currWeaponIndex]; }
	}
	
	public GameObject CurrWeaponMuzzleFX
	{
		get { return _muzzleFXes[_currWeaponIndex]; }
	}

	public GameObject CurrWeaponMuzzleFXZoom
	{
		get { return _muzzleFXesZoom[_currWeaponIndex]; }
	}
	
	public GameObject CurrWeaponGO
	{
		get { return _equippedWeaponsGOs[_currWeaponIndex]; }
	}

	public SpecialWeaponController CurrWeaponScpecialController
	{
		get { return _specialWeaponsControllers[_currWeaponIndex]; }
	}
	
	public void SetWeaponObjects(List<GameObject> weaponGOs)
	{
		// A count mismatch is only logged, and the method carries on.
		if (weaponGOs.Count != _numEquippedWeapons)
		{
			DDebug.LogError("Number of weapon objects is different than weapon items set in the constructor. Fix it.", LogTags.defaultTag);
		}
		
		// Every array is sized by the item count, not by weaponGOs.Count, so slot j in each array
		// belongs to item j.
		_equippedWeaponsGOs = new GameObject[_numEquippedWeapons];
		_weaponsSoundsSets = new WeaponSoundsSet[_numEquippedWeapons];
		_weaponsObjects = new WeaponObject[_numEquippedWeapons];
		_bulletSources = new GameObject[_numEquippedWeapons];
		_bulletSourcesZoom = new GameObject[_numEquippedWeapons];
		_muzzleFXes = new GameObject[_numEquippedWeapons];
		_muzzleFXesZoom = new GameObject[_numEquippedWeapons];
		_specialWeaponsControllers = new SpecialWeaponController[_numEquippedWeapons];

        GameObject go;
		WeaponItem item = null;
		for (int j = 0; j < _equippedWeaponsItems.Length; j++)
		{
			item = _equippedWeaponsItems[j];
			
			// The first object whose name equals the item's itemKey is taken, and later objects
			// with the same name are ignored. A slot with no match stays null and is logged.
			for (int k = 0; k < weaponGOs.Count; k++)
			{
				go = weaponGOs[k];
				if (item.itemKey == go.name)
				{
					_equippedWeaponsGOs[j] = go;
					break;
				}
			}
			
			if (_equippedWeaponsGOs[j] == null)
			{
				DDebug.LogError("No game object found for \"" + item.itemKey + "\". Check whether GOs names match gear keys.", LogTags.defaultTag);
			}
		}

		WeaponObject wo;
		List<WeaponItem> allWeaponItems = EquipmentManager.Instance.GetAllAvailableWeapons();
		for (int i = 0; i < _equippedWeaponsGOs.Length; i++)
		{
			go = _equippedWeaponsGOs[i];
			
			wo = go.GetComponent<WeaponObject>();
            if (wo == null)
            {
				DDebug.LogError("No WeaponObject found for \"" + go.name + "\"", LogTags.defaultTag);
            }

			_weaponsSoundsSets[i] = wo.sounds;
			_bulletSources[i] = wo.bulletSource;
			_bulletSourcesZoom[i] = wo.bulletSourceZoom;
			_muzzleFXes[i] = wo.muzzleFX;
			_muzzleFXesZoom[i] = wo.muzzleFXZoom;
			// GetComponent returns null when the object has no such component, so a slot in this
			// array can be null.
			_specialWeaponsControllers[i] = wo.GetComponent(typeof(SpecialWeaponController)) as SpecialWeaponController;
			
			// Each object is deactivated here, so all equipped weapons start hidden until
			// activated elsewhere.
			go.SetActive(false);
		}

		_initialized = true;
	}
	
	public bool SetCurrWeapon(int weaponIndex)
	{
		// On an invalid index the current weapon stays unchanged and false is returned.
		if (!IsWeaponIdexValid(weaponIndex))
		{
            return false;
		}

		_currWeaponIndex = weaponIndex;
        return true;
	}
	
	public int GetWeaponIndex(string weaponKey)
	{
		// Returns the slot index for the key, or -1 when no equipped item has that key, without
		// logging.
		return GetGearIndex(weaponKey, _equippedWeaponsItems);
	}
	
	public WeaponItem GetWeaponItem(int weaponIndex)
	{
		if (!IsWeaponIdexValid(weaponIndex))
		{
			return null;
		}

		return _equippedWeaponsItems[weaponIndex];
	}

    public WeaponState GetWeaponState(int weaponIndex)
	{
		if (!IsWeaponIdexValid(weaponIndex))
		{
			return null;
		}

		return _weaponsStates[weaponIndex];
	}
	
	public void Destroy()
	{
	}
	
	public bool IsWeaponIdexValid(int index)
	{
		// The valid range is 0 to _numEquippedWeapons - 1. With three weapons, index 3 fails, and
		// so does any index when none are equipped. Every rejected index logs an error.
		if (index < 0 || index > _numEquippedWeapons - 1)
		{
			DDebug.LogError("Attempt to use weapon index that doesn't exist", LogTags.defaultTag);
			return false;
		}
		
		return true;
	}
	
	private WeaponItem GetByName(string name, WeaponItem[] items)
	{
		int index = GetGearIndex(name, items);
		if (index < 0)
		{
			return null;
		}
		
		return items[index];
	}
	
	private int GetGearIndex(string name, WeaponItem[] items)
	{
		int count = items.Length;
		// Linear search that returns the first item whose itemKey equals name, or -1 when none
		// matches or the array is empty.
		for (int i = 0; i < count; ++i)
		{
			if (name == items[i].itemKey)
			{
				return i;
			}
		}
		
		return -1;
	}
}
