using UnityEngine;

/// <summary>
/// The graphics quality the player runs with. It is saved in UserPreferences.QualitySetting
/// ("qualitySetting"); the level's index is Unity's quality level, lowest first.
/// </summary>
public static class QualityController
{
	public enum QualityLevel
	{
		LOW = 0,
		NORMAL = 1,
		HIGH = 2,
		/// <summary>Highest level, with the extra effects (blood decals).</summary>
		pc = 3
	}

	private const string QUALITY_SETTING_KEY = "qualitySetting";

	/// <summary>
	/// Devices that never had a quality chosen start here.
	/// </summary>
	private const QualityLevel DEFAULT_QUALITY = QualityLevel.HIGH;

	private static QualityLevel _currentQuality = DEFAULT_QUALITY;
	private static bool _applied;

	public static bool QualityWasNeverSet()
	{
		return !CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey(QUALITY_SETTING_KEY);
	}

	/// <summary>
	/// Applies the level and saves it.
	/// </summary>
	public static void SetQuality(QualityLevel quality)
	{
		UserPreferences.QualitySetting = (int)quality;
		Apply(quality);
	}

	/// <summary>
	/// Applies the saved level, or the default one when none was saved (without saving it).
	/// </summary>
	public static void RestoreSavedQuality()
	{
		QualityLevel quality = DEFAULT_QUALITY;
		if (!QualityWasNeverSet())
		{
			int saved = UserPreferences.QualitySetting;
			if (saved >= (int)QualityLevel.LOW && saved <= (int)QualityLevel.pc)
			{
				quality = (QualityLevel)saved;
			}
		}
		Apply(quality);
	}

	public static QualityLevel GetQuality()
	{
		if (!_applied)
		{
			RestoreSavedQuality();
		}
		return _currentQuality;
	}

	private static void Apply(QualityLevel quality)
	{
		_currentQuality = quality;
		_applied = true;
		QualitySettings.SetQualityLevel((int)quality, true);
	}
}
