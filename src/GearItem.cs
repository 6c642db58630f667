/*
 * Describes a purchasable gear item as a ScriptableObject asset: its names, key, price, currency
 * type, arsenal availability and category. Availability, price and currency type are read at
 * runtime from persistent storage under a key built from a prefix plus itemKey. The serialized
 * fields act only as defaults until a value has been written there. Turning availability on when
 * it was off dispatches an event carrying the item. Static helpers map a category to a display
 * label and to a UI tab node name, and instance wrappers apply them to the item's own category.
 */
using UnityEngine;

public class GearItem : ScriptableObject 
{
	/// <summary>
	/// Event name constants; BECAME_AVAILABLE_IN_ARSENAL is dispatched with the GearItem itself as
	/// payload.
	/// </summary>
	public struct Events
	{
		public const string BECAME_AVAILABLE_IN_ARSENAL = "GearItem.BECAME_AVAILABLE_IN_ARSENAL";
	}

    public string gearName = "item";
	public string localizedNameKey = string.Empty;

    /// <summary>
    /// Serialized defaults for CurrencyTypeIsSoft and Price; the properties use them only when no
    /// stored value exists for this itemKey.
    /// </summary>
    [SerializeField] private bool currencyTypeIsSoft = true;  
    [SerializeField] private int price = 1;    

    /// <summary>
    /// Suffix of every persistent key below and the value GearItemCollection matches on, so two
    /// assets sharing a key would share stored price, currency and availability.
    /// </summary>
    public string itemKey = "uniqueItemKey";
    public string description = string.Empty; 
    public string iconPath = string.Empty;

    [Tooltip("Whether it can be bought in arsenal for gold or eagles")]
    [SerializeField]  private bool availableInArsenal = true;
    public bool freeFirstUpgrade = false;
    public bool consumable = false;
    public int freeConsumable = 0;
    public int freeUpgradesToDisplay = 0;

    public GearItemCategory category;

    /// <summary>
    /// Full keys are prefix plus itemKey, e.g. PRICE_KEY_PPREFIX + itemKey for the stored price.
    /// </summary>
    const string AVAILABLE_IN_ARSENAL_KEY = "GearItem.availableInArsenal";
    public const string PRICE_KEY_PPREFIX = "GearItem.Price.";
    public const string CURRENCY_SOFT_KEY_PPREFIX = "GearItem.CurrencyTypeIsSoft.";

    public bool AvailableInArsenal
    {
        get
        {
            // Falls back to the serialized availableInArsenal flag when nothing is stored for this
            // item.
            return Galnovia.PersistentData.GetBool(AVAILABLE_IN_ARSENAL_KEY + itemKey, availableInArsenal, Galnovia.PersistentData.StartTrackMode.encrypted);
        }
		set
		{
			// The getter is read before the write, so the event fires only on a false-to-true
			// change and setting true again does not re-dispatch; dispatch is also called before
			// the new value is stored.
			if (value == true && !AvailableInArsenal)
			{
				Evt<GearItem>.Dispatch(Events.BECAME_AVAILABLE_IN_ARSENAL, this);
			}

			Galnovia.PersistentData.SetBool(AVAILABLE_IN_ARSENAL_KEY + itemKey, value, true);
		}
    }

    public int Price
    {
        // Stored through ObscuredPrefs with the serialized price as default; the setter changes
        // only the stored value, never the asset field.
        get { return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(PRICE_KEY_PPREFIX + itemKey, price); }
        set { CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(PRICE_KEY_PPREFIX + itemKey, value); }
    }

    public bool CurrencyTypeIsSoft
    {
        // Stored in plain PlayerPrefs as 1 or 0; any stored value other than 1 reads as hard
        // currency.
        get { return PlayerPrefs.GetInt(CURRENCY_SOFT_KEY_PPREFIX + itemKey, currencyTypeIsSoft ? 1 : 0) == 1; }
        set { PlayerPrefs.SetInt(CURRENCY_SOFT_KEY_PPREFIX + itemKey, value ? 1 : 0); }
    }

	

	public string LocalizedName
	{
		get
		{
            // A null or empty localization key falls back to the raw gearName.
            return string.IsNullOrEmpty(localizedNameKey) ? gearName : Localization.Get(localizedNameKey);
		}
	}

    public override string ToString()
    {
        return gearName;
    }

    /// <summary>
    /// SNIPER_RIFLE has no case here, so it yields an empty string.
    /// </summary>
    public static string GetCategoryNameFor(GearItem.GearItemCategory category)
    {
        string catName = string.Empty;

        switch (category)
        {
            case GearItem.GearItemCategory.ASSAULT_RIFLE: catName = "ASSAULT"; break;
            case GearItem.GearItemCategory.BOOST: catName = "BOOST"; break;
            case GearItem.GearItemCategory.HEAVY_RIFLE: catName = "HEAVY RIFLE"; break;
            case GearItem.GearItemCategory.PISTOL: catName = "PISTOL"; break;
            case GearItem.GearItemCategory.SHOTGUN: catName = "SHOTGUN"; break;
            case GearItem.GearItemCategory.SMG: catName = "SMG"; break;
			case GearItem.GearItemCategory.MELEE: catName = "MELEE"; break;
        }

        return catName;
    }

    /// <summary>
    /// MELEE logs an error and, like any unmatched value, returns an empty string.
    /// </summary>
    public static string GetUIMapNodeFor(GearItem.GearItemCategory category)
    {
        string nodeName = string.Empty;

        switch (category)
        {
            case GearItem.GearItemCategory.ASSAULT_RIFLE: nodeName = "assaultRifleTab"; break;
            case GearItem.GearItemCategory.BOOST: nodeName = "boostTab"; break;
            case GearItem.GearItemCategory.HEAVY_RIFLE: nodeName = "heavyRifleTab"; break;
            case GearItem.GearItemCategory.PISTOL: nodeName = "pistolTab"; break;
            case GearItem.GearItemCategory.SHOTGUN: nodeName = "shotgunTab"; break;
            case GearItem.GearItemCategory.SMG: nodeName = "smgTab"; break;
            case GearItem.GearItemCategory.SNIPER_RIFLE: nodeName = "sniperRifleTab"; break;
			case GearItem.GearItemCategory.MELEE: DDebug.LogError("You are trying to get node name for MELEE gears category which there is none") ; break;
        }

        return nodeName;
    }

    public string GetCategoryName()
    {
		return GetCategoryNameFor (category);
    }
    
    public string GetUIMapNode()
    {
		return GetUIMapNodeFor (category);
    }

    /// <summary>
    /// Unity serializes enum fields by their numeric value, so reordering or inserting members
    /// changes the category that existing assets load with.
    /// </summary>
    public enum GearItemCategory
    {
        BOOST,
        PISTOL,
        ASSAULT_RIFLE,
        SHOTGUN,
        HEAVY_RIFLE,
        SMG,
		MELEE,
        SNIPER_RIFLE,
    }
}
