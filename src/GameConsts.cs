/*
 * Shared string and number constants, scene and bundle path lists, and a lookup from upgrade names
 * to unit suffixes.
 */
using UnityEngine;

public class GameConsts 
{
	/// <summary>
	/// The static readonly names cannot be used as switch case labels. Only the const names below
	/// appear in GetUpgradeUnit.
	/// </summary>
	public static readonly string UPGRADE_NAME_DURATION = "duration";
	public static readonly string UPGRADE_NAME_HEALTH = "health";
	public static readonly string UPGRADE_NAME_RELOAD_TIME = "reload";
	public static readonly string UPGRADE_NAME_RESIST_HIT_COUNT = "resistHitCount";
	public const string UPGRADE_NAME_ACCURACY = "accuracy";
	public const string UPGRADE_NAME_CLIP_CAPACITY = "clipCapacity";
	public const string UPGRADE_NAME_FIRE_RATE = "fireRate";
	public const string UPGRADE_NAME_COOLDOWN = "cooldown";
	public const string UPGRADE_NAME_ZOOM = "zoom";

	public static readonly string WEAPON_ICONS_BUNDLE_NAME = "weaponicons";
	/// <summary>
	/// BundledBundles reads this static readonly field during static initialization, which runs in
	/// textual order, so it must stay declared above that array or the entry would be null.
	/// </summary>
	public static readonly string RANKS_BUNDLE_NAME = "ranks-bundle";
	
	public static readonly string NOTIFICATION_EVENT_SUFIX = "NotificationEvent.";

	public const string SECOND_SLOT_KEY = "pistol";
	public const string FIRST_SLOT_KEY = "weapon";

	public static readonly int SURVIVAL_ENEMIES_COUNT = 20;

	// all scenes which are required to bootstrap app and go into harbor
	public static readonly string[] MenuScenesPaths = new string[]
	{
        "assets/_game/scenes/minisplashscene.unity",
		"assets/_game/scenes/splashscene.unity",
		"assets/_game/scenes/mainmenu.unity"
	};

	// scenes with custom bundling logic
	public static readonly string[] UnbundledScenesPaths = new string[]
	{
		"assets/_game/scenes/sharedscene.unity",
		"assets/_game/scenes/missions/harbor/tutorial.unity",
		"assets/_game/scenes/missions/harbor/survivalmissionallinone.unity",
		"assets/_game/scenes/missions/harbor/survivalmissionallinone2.unity",
		"assets/_game/scenes/missions/harbor/survivalmissionallinone3.unity",
		"assets/_game/scenes/missions/harbor/shootingrange_1.unity",
		"assets/_game/scenes/missions/harbor/bossmission1.unity",
		"assets/_game/scenes/missions/harbor/specmission1.unity"
	};

	// bundles which are part of the main bundle and should not packaged separetely
	public static readonly string[] BundledBundles = new string[]
	{
		"resources",
		"popup-bundle",
		"harbor-ui-bundle",
		"gamemusic",
		WEAPON_BUNDLE_PREFIX + "fnfal",
		WEAPON_BUNDLE_PREFIX + "magnum044",
		WEAPON_BUNDLE_PREFIX + "uzi",
		WEAPON_BUNDLE_PREFIX + "ssg08",
		WEAPON_BUNDLE_PREFIX + "m60",
        WEAPON_BUNDLE_PREFIX + "ak-47",
		RANKS_BUNDLE_NAME
	};

	/// <summary>
	/// A const is fixed at compile time, so BundledBundles can use it even though it is declared
	/// further up.
	/// </summary>
	public const string WEAPON_BUNDLE_PREFIX = "weapon_";

	/// <summary>
	/// Maps the five const upgrade names to display units. Any other name, such as "health", gets a
	/// single space.
	/// </summary>
	public static string GetUpgradeUnit(string upgrade_name)
	{
		switch (upgrade_name)
		{
			case GameConsts.UPGRADE_NAME_ACCURACY:
				return "%";
			case GameConsts.UPGRADE_NAME_CLIP_CAPACITY:
				return "RNDS";
			case GameConsts.UPGRADE_NAME_FIRE_RATE:
				return "RDS";
			case GameConsts.UPGRADE_NAME_COOLDOWN:
				return "S";
			case GameConsts.UPGRADE_NAME_ZOOM:
				return "X";
		}

		return " ";
	}
}
