/*
 * Sets up the menu scene and offers panel navigation plus developer actions. Awake reports a
 * failed or unavailable integrity check to analytics once, remembering that in ObscuredPrefs.
 * Start frees weapon asset bundles and two result popups, preloads a rewarded ad once per run and,
 * when online, preloads four weapon bundles. A list of panels works as a stack for navigation. The
 * remaining public methods edit saved progress, currencies, timers and debug settings, and several
 * of them quit the application afterwards.
 */
using System;
using UnityEngine;
using AssetBundles;
using System.Collections.Generic;
using UnityHelpers;
using System.Linq;
using CodeStage.AntiCheat.Signing;
using CodeStage.AntiCheat.ObscuredTypes;
using GameAnalyticsSDK;

public class MainMenuLogic : MonoBehaviour {

	const string GENUINE_KEY = "MainMenuLogic.GENUINE_KEY";
	const string GENUINE_CHECK_KEY = "MainMenuLogic.GENUINE_CHECK_KEY";

	public UILabel skillLevelLabel;

	/// <summary>
	/// Static, so the rewarded ad is preloaded at most once per application run even when the menu
	/// loads again.
	/// </summary>
	private static bool _rewardedPreloaded = false;

	private List<GameObject> panels = new List<GameObject> ();

	public void Awake () {
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		if (IntegrityChecker.IntegrityCheckAvailable ()) {
			if (!IntegrityChecker.Valid ()) {
				if (!ObscuredPrefs.GetBool (GENUINE_KEY)) {
					ObscuredPrefs.SetBool (GENUINE_KEY, true);
					// The GENUINE_KEY flag makes this event go out only for the first failed check
					// while that flag is stored.
					Evt<string>.Dispatch ("GameAnalytics.Genuine", "not");
				}
			}
		} else {
			// The key includes the bundle version code, so the "can't tell" event is sent once per
			// app version rather than once ever.
			if (!ObscuredPrefs.GetBool (GENUINE_CHECK_KEY + CurrentBundleVersion.bundleVersionCode)) {
				ObscuredPrefs.SetBool (GENUINE_CHECK_KEY + CurrentBundleVersion.bundleVersionCode, true);
				Evt<string>.Dispatch ("GameAnalytics.Genuine", "can't tell for version: " + CurrentBundleVersion.bundleVersionCode);
			}
		}
	}

	private void Start () {
		// Unloads every loaded bundle whose name contains weapon_ before preloading the ones
		// needed below.
		var weaponsBundles = AssetBundleManager.GetLoadedAssetBundleNames ().Where (x => x.Contains ("weapon_"));
		foreach (string bundle in weaponsBundles) {
			AssetBundleManager.UnloadAssetBundle (bundle);
		}

		PopupLoader.Instance.UnloadPopup<MissionSuccessPopup> ();
		PopupLoader.Instance.UnloadPopup<RewardsController> ();

		if (TutorialManager.TutorialPassed () && !_rewardedPreloaded) {
			MonoSingleton<Adverts>.instance.PreloadRewarded ();
			_rewardedPreloaded = true;
		}

		// The two fixed weapon bundles and the bundles of the equipped primary and secondary
		// weapons are only preloaded when some network is reachable.
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			AssetBundleManager.PreLoadAssetBundle ("weapon_ak-47");
			AssetBundleManager.PreLoadAssetBundle ("weapon_m60");
			AssetBundleManager.PreLoadAssetBundle (EquipmentManager.Instance.GetPrimaryWeapon ().WeaponBundleName);
			AssetBundleManager.PreLoadAssetBundle (EquipmentManager.Instance.GetSecondaryWeapon ().WeaponBundleName);
		}
	}

	public void SetCurrentPanel (GameObject panel) {
		if (panel) {
			panels.Add (panel);
		}
	}

	public GameObject DeactivateCurrentPanel () {
		// The last entry in panels is the current panel; this hides it but keeps it in the list,
		// and returns null in every case.
		var currentPanel = panels.Count > 0 ? panels [panels.Count - 1] : null;
		if (currentPanel) {
			currentPanel.SetActive (false);
		}

		return null;
	}

	public GameObject PopPreviousPanel () {
		var currentPanel = panels.Count > 0 ? panels [panels.Count - 1] : null;
		// When a previous panel exists, both top entries are removed, so the returned previous
		// panel is no longer in the list; with fewer than two panels nothing changes and null is
		// returned.
		var previousPanel = panels.Count > 1 ? panels [panels.Count - 2] : null;

		if (previousPanel) {
			if (currentPanel) {
				currentPanel.SetActive (false);
			}

			panels.RemoveAt (panels.Count - 1);
			panels.RemoveAt (panels.Count - 1);

			return previousPanel;
		}

		return null;
	}

	public GameObject ForgetCurrentPanel () {
		// Unlike PopPreviousPanel, this removes only the top entry, and it returns null.
		var currentPanel = panels.Count > 0 ? panels [panels.Count - 1] : null;
		if (currentPanel) {
			panels.RemoveAt (panels.Count - 1);
			currentPanel.SetActive (false);
		}


		return null;
	}

	public void ResetAll () {
		PlayerPrefs.DeleteAll ();
		PlayerPrefs.Save ();
		UserPreferences.SoftCurrency = 0;
		UserPreferences.HardCurrency = 0;

		Delayed.Call (0.3f, () => Application.Quit ());
	}

	public void ResetAllWithoutExit () {
		PlayerPrefs.DeleteAll ();
		PlayerPrefs.Save ();
		UserPreferences.SoftCurrency = 0;
		UserPreferences.HardCurrency = 0;
	}

	public void ConsumeEnergy () {
		// Energy is only spent when at least one unit is left, so this call cannot push it below
		// zero.
		if (DailyChallengeController.GetCurrentEnergy () > 0) {
			DailyChallengeController.UseEnergy (1);
		}
	}

	public void AddEnergy () {
		if (!DailyChallengeController.HasMaxEnergy ()) {
			DailyChallengeController.AddFreeEnergy ();
		}
	}

	public void ConsumeBoosts () {
		Galnovia.PersistentData.SetInt ("mega_clip", 0, true);
		Galnovia.PersistentData.SetInt ("die_hard", 0, true);
		Galnovia.PersistentData.SetInt ("slowMotion", 0, true);
	}

	public void ResetStarBonus () {
		StarBonusTimeManager.ResetTimer ();
	}

	public void ResetFreeBonus () {
		DailyRewardController.ResetTimer ();
	}

	public void ResetMoney () {
		UserPreferences.SoftCurrency = 0;
		UserPreferences.HardCurrency = 0;
	}

	/// <summary>
	/// Debug grants: 25000 soft currency or 100 hard currency per call.
	/// </summary>
	public void AddSoftCurrency () {
		UserPreferences.SoftCurrency += 25000;
	}

	public void AddHardCurrency () {
		UserPreferences.HardCurrency += 100;
	}

	public void ClearCache () {
		Caching.CleanCache ();
	}

	public void FpsCounterToggle () {
		DeveloperOptions.ShowFpsCounter = !DeveloperOptions.ShowFpsCounter;
	}

	public void DisplayDDNAInfo () {

		// Tokens are wrapped every 40 characters before display; null or empty ones appear as "-".
		var iosNotificationToken = BreakLongString (DeltaDNA.DDNA.Instance.PushNotificationToken);
		var androidRegistrationID = BreakLongString (DeltaDNA.DDNA.Instance.AndroidRegistrationID);
		PopupLoader.PopupDelegate<MenuTutorialPopup> popupCallback = majorPopup => {
			majorPopup.Show ("DDNA INFO",
				"user id:\n" + DeltaDNA.DDNA.Instance.UserID.ToUpper () +
				"\nsession id:\n" + DeltaDNA.DDNA.Instance.SessionID.ToUpper () +
				"\npush token:\n" + (string.IsNullOrEmpty (iosNotificationToken) ? "-" : iosNotificationToken.ToUpper ()) +
				"\nandroid id:\n" + (string.IsNullOrEmpty (androidRegistrationID) ? "-" : androidRegistrationID.ToUpper ()),
				"OKEJOZA",
				string.Empty,
				string.Empty,
				null,
				null
			);

			// The developer options menu is toggled inside the popup callback, once the popup has
			// been obtained.
			MenuDeveloperOptions.Instance.Toggle ();
		};

		PopupLoader.Instance.GetPopup<MenuTutorialPopup> (popupCallback);
	}

	private string BreakLongString (string str) {
		if (string.IsNullOrEmpty (str)) {
			return str;
		}

		int i = 0;
		// foreach walks the original string, so inserting into str does not change the loop
		// length; a newline is added each time the counter reaches a multiple of 40, first after
		// 40 characters.
		foreach (var ch in str) {
			if (++i % 40 == 0) {
				str = str.Insert (i, "\n");
			}
		}

		return str;
	}

	public void UnlockPrimaryMissions () {
		// Finds the set whose view name matches the current mission's set, marks all its primary
		// missions done by setting CurrentPrimary to their count, then saves and quits.
		var sets = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;
		ChallengeMissionSet set = null;

		for (int i = 0; i < sets.Count; ++i) {
			if (sets [i].missionViewName == ChallengeMissionSlot.CurrentMission.missionSet.missionViewName) {
				set = sets [i];
				break;
			}
		}

		set.CurrentPrimary = set.missions.Count;

		ObscuredPrefs.Save ();
		Application.Quit ();
	}

	public void IncreaseSkillLevel () {
		// Steps the skill by 0.2 and shows the new value in the label; DecreaseSkillLevel mirrors
		// it.
		Autobalance.PlayerSkill += 0.2f;
		skillLevelLabel.text = "SKILL LEVEL: " + Autobalance.PlayerSkill;
	}

	public void DecreaseSkillLevel () {
		Autobalance.PlayerSkill -= 0.2f;
		skillLevelLabel.text = "SKILL LEVEL: " + Autobalance.PlayerSkill;
	}

	public void UnlockChallenge () {
		WeaponTrialMissionTimer.ResetTimer ();
	}

	public void ResetDailyTasks () {
		DailyTaskManager.HardReset ();
	}

	public void UnlockSpecopsMissions () {
		// Same lookup as UnlockPrimaryMissions, but fills CurrentSpecops instead.
		var sets = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;
		ChallengeMissionSet set = null;

		for (int i = 0; i < sets.Count; ++i) {
			if (sets [i].missionViewName == ChallengeMissionSlot.CurrentMission.missionSet.missionViewName) {
				set = sets [i];
				break;
			}
		}

		set.CurrentSpecops = set.specOps.Count;

		ObscuredPrefs.Save ();
		Application.Quit ();
	}

	public void UnlockNextWorld () {
		// A player who has not passed the tutorial is pushed past it and given large currency
		// balances first.
		if (!TutorialManager.TutorialPassed ()) {
			MonoSingleton<TutorialManager>.instance.ForcePassTutorial ();
			UserPreferences.SoftCurrency = 4500000;
			UserPreferences.HardCurrency = 1000000;
		}
		var sets = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;
		ChallengeMissionSet set = null;

		for (int i = 0; i < sets.Count; ++i) {
			if (sets [i].missionViewName == ChallengeMissionSlot.CurrentMission.missionSet.missionViewName) {
				set = sets [i];
				break;
			}
		}

		if (set == null) {
			return;
		}

		// Completes only the primary and spec-ops missions of the current set, then grants the
		// three weapons below.
		set.CurrentPrimary = set.missions.Count;
		set.CurrentSpecops = set.specOps.Count;

		// Each weapon gets an entry of 1 plus five upgrade stats set to 7. PersistentData.Save
		// writes them, and unlike UnlockAll this method does not quit.
		Galnovia.PersistentData.SetInt ("ak-47", 1, true);
		Galnovia.PersistentData.SetInt ("ak-47_accuracy", 7, true);
		Galnovia.PersistentData.SetInt ("ak-47_damage", 7, true);
		Galnovia.PersistentData.SetInt ("ak-47_clipCapacity", 7, true);
		Galnovia.PersistentData.SetInt ("ak-47_fireRate", 7, true);
		Galnovia.PersistentData.SetInt ("ak-47_cooldown", 7, true);

		Galnovia.PersistentData.SetInt ("mk11", 1, true);
		Galnovia.PersistentData.SetInt ("mk11_accuracy", 7, true);
		Galnovia.PersistentData.SetInt ("mk11_damage", 7, true);
		Galnovia.PersistentData.SetInt ("mk11_clipCapacity", 7, true);
		Galnovia.PersistentData.SetInt ("mk11_fireRate", 7, true);
		Galnovia.PersistentData.SetInt ("mk11_cooldown", 7, true);

		Galnovia.PersistentData.SetInt ("f2000", 1, true);
		Galnovia.PersistentData.SetInt ("f2000_accuracy", 7, true);
		Galnovia.PersistentData.SetInt ("f2000_damage", 7, true);
		Galnovia.PersistentData.SetInt ("f2000_clipCapacity", 7, true);
		Galnovia.PersistentData.SetInt ("f2000_fireRate", 7, true);
		Galnovia.PersistentData.SetInt ("f2000_cooldown", 7, true);


		Galnovia.PersistentData.Save ();
	}

	public void UnlockAll () {
		if (!TutorialManager.TutorialPassed ()) {
			MonoSingleton<TutorialManager>.instance.ForcePassTutorial ();
			UserPreferences.SoftCurrency = 4500000;
			UserPreferences.HardCurrency = 1000000;
		}
		var sets = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;

		// Every mission set is uncovered, has all its primary, spec-ops and sniper missions
		// completed, and has its boss marked done.
		foreach (var set in sets) {
			set.IsWorldUncovered = true;
			set.CurrentPrimary = set.missions.Count;
			set.CurrentSpecops = set.specOps.Count;
			set.CurrentSniper = set.sniper.Count;
			set.BossCompleted = true;
		}

		Galnovia.PersistentData.SetInt ("ak-47", 1, true);
		Galnovia.PersistentData.SetInt ("ak-47_accuracy", 7, true);
		Galnovia.PersistentData.SetInt ("ak-47_damage", 7, true);
		Galnovia.PersistentData.SetInt ("ak-47_clipCapacity", 7, true);
		Galnovia.PersistentData.SetInt ("ak-47_fireRate", 7, true);
		Galnovia.PersistentData.SetInt ("ak-47_cooldown", 7, true);

		Galnovia.PersistentData.SetInt ("mk11", 1, true);
		Galnovia.PersistentData.SetInt ("mk11_accuracy", 7, true);
		Galnovia.PersistentData.SetInt ("mk11_damage", 7, true);
		Galnovia.PersistentData.SetInt ("mk11_clipCapacity", 7, true);
		Galnovia.PersistentData.SetInt ("mk11_fireRate", 7, true);
		Galnovia.PersistentData.SetInt ("mk11_cooldown", 7, true);

		Galnovia.PersistentData.SetInt ("f2000", 1, true);
		Galnovia.PersistentData.SetInt ("f2000_accuracy", 7, true);
		Galnovia.PersistentData.SetInt ("f2000_damage", 7, true);
		Galnovia.PersistentData.SetInt ("f2000_clipCapacity", 7, true);
		Galnovia.PersistentData.SetInt ("f2000_fireRate", 7, true);
		Galnovia.PersistentData.SetInt ("f2000_cooldown", 7, true);


		Galnovia.PersistentData.Save ();
		Application.Quit ();
	}
}
