/*
 * Fills one mission card in the mission menu and starts the mission it shows. CreateMissionView
 * stores the mission, its set and list, then paints the name, progress counter, weapon power
 * colours, reward and the play button handler. SetWeaponIcons repaints the weapon buttons whenever
 * an equip event arrives while the card is active. Every play path either shows a briefing, warns
 * about weak or missing weapons, or offers a download, and otherwise reaches PlayMission. The
 * static PlayMission checks bundles, a shared loading flag, the weapon trial cooldown and energy
 * before it schedules the scene load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;
using UnityHelpers;
using AssetBundles;

public class ChallengeMissionSlot : MonoBehaviour
{
	public ProgressBarUnderMissionName progress;

	/// <summary>
	/// How far the recommended power may exceed a weapon's power before its background turns red
	/// instead of yellow.
	/// </summary>
	public const int redIconThreshold = 2;

	public ChallengeMissionSet @set;
	public ChallengeMission mission;
	public List<ChallengeMission> missionsArray;
	int maxIconWidth = 250;
	int maxIconHeight = 150;

	public UILabel missionName;
	public UILabel missionDescription;
	public UILabel missionCounter;
	public UILabel primaryPower;
	public UISprite primaryPowerBg;
	public UITexture primaryIcon;
	public UILabel secondaryPower;
	public UISprite secondaryPowerBg;
	public UITexture secondaryIcon;
	public UILabel missionRecommendedPower;
	public UISprite totalPowerBarBg;

	public UIText rewardCounter;
	public UILabel xpCounterLabel;
	public UILabel weaponTrialTimer;

	public Task defaultStarTask;
	public GameObject playOnlyButton;

	public UIWidget completedIndicator;

	public GameObject rewardGroup;

	public BriefingPanel briefing;
	public BriefingPanel briefingBoss;


	public TriggerAnimations newSpecOpsTrigger;
	public TriggerAnimations completedTrigger;
	public TriggerAnimations bossUnlockedTrigger;


	/// <summary>
	/// Static, so it is shared by every card and by callers of the static PlayMission. It is set
	/// while a load is being scheduled so that a second call returns false, and every early exit
	/// clears it again.
	/// </summary>
	static bool missionLoading = false;

	public Color okColor;
	public Color warningColor;
	public Color badColor;

	/// <summary>
	/// Set when the play button is clicked. CurrentMission reads it to stay on the set the player
	/// last played.
	/// </summary>
	public static ChallengeMission LastMissionPlayed = null;
	/// <summary>
	/// Points at whichever card ran Awake most recently.
	/// </summary>
	public static ChallengeMissionSlot instance = null;
	ChallengeMission lastViewedMission;

	#region NarrationOnMission2
	const string SHOWN_SECOND_MISSION_STORY_KEY = "shownSecondMissionStory";
	const string SHOWN_SECOND_MISSION_TITLE_KEY = "secondMissionMapTitleNarration";
	const string SHOWN_SECOND_MISSION_DESCRIPTION_KEY = "secondMissionMapDescriptionNarration";

	/// <summary>
	/// Backed by persistent data, so the flag keeps its value across sessions.
	/// </summary>
	bool shownSecondMissionNarration
	{
		get { return Galnovia.PersistentData.GetBool(SHOWN_SECOND_MISSION_STORY_KEY); }
		set { Galnovia.PersistentData.SetBool(SHOWN_SECOND_MISSION_STORY_KEY, value); }
	}
	#endregion


	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Hides every menu tutorial step whenever the card is disabled.
	/// </summary>
	void OnDisable()
	{
		MenuTutorialStep.Instance.HideAll();
	}

	public ChallengeMission LastViewedMission
	{
		get { return lastViewedMission; }
	}

	/// <summary>
	/// Picks the set: the last played mission's set, or else the first set that is not completed,
	/// or the last set when all are completed. Within that set it returns the first unfinished
	/// primary mission, then the first unfinished spec op, then the first boss. If none of these is
	/// found, it returns the last primary mission. Example: with sets A (completed) and B (open)
	/// and nothing played yet, it returns B's first unfinished mission.
	/// </summary>
	public static ChallengeMission CurrentMission
	{
		get
		{
			ChallengeMissionSet set = null;
			if (LastMissionPlayed != null)
			{
				set = LastMissionPlayed.missionSet;
			}
			else
			{
				List<ChallengeMissionSet> sets = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;
				set = sets.Last();
				for (int i = 0; i < sets.Count; i++)
				{
					if (!sets[i].Completed)
					{
						set = sets[i];
						break;
					}
				}
			}


			foreach (ChallengeMission m in set.missions)
			{
				if (!m.Finished)
				{
					return m;
				}
			}

			foreach (ChallengeMission m in set.specOps)
			{
				if (!m.Finished)
				{
					return m;
				}
			}

			if (set.boss.Count > 0)
			{
				return set.boss.First();
			}

			return set.missions.Last();

		}
	}

	void OnEnable()
	{
		EvtBase<EvtDelegate<string, string>>.Register("PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT", OnItemEquippedToSlot);
	}

	public void OnDestroy()
	{
		EvtBase<EvtDelegate<string, string>>.Unregister("PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT", OnItemEquippedToSlot);

	}

	/// <summary>
	/// The handler stays registered until OnDestroy, so it can fire while the card is disabled. The
	/// Unity null check and activeInHierarchy keep it from repainting destroyed or hidden cards.
	/// </summary>
	void OnItemEquippedToSlot(string key, string slot)
	{
		if (this != null && gameObject.activeInHierarchy)
		{
			SetWeaponIcons();
		}
	}


	/// <summary>
	/// Colours the background by power, shows the weapon's current power, and spawns the weapon
	/// model into the icon's object. It uses the equipped skin when one is set.
	/// </summary>
	void SetWeaponButton(int recommendedPower, WeaponItem weapon, UILabel powerLabel, UISprite background, UITexture weaponIcon)
	{
		SetSimpleWeaponButton(recommendedPower, weapon, background);

		powerLabel.text = weapon.WeaponPower.ToString();

		string equippedSkinKey = PersistentDataAccessors.GetEquippedSkin(weapon.itemKey);

		if (string.IsNullOrEmpty(equippedSkinKey))
		{
			GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(weaponIcon.gameObject, weapon);
		}
		else
		{
			GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(weaponIcon.gameObject, weapon, skin: weapon.GetSkinWithId(equippedSkinKey));
		}            
	}

	/// <summary>
	/// When reached through SetWeaponIcons, both comparisons use the current mission's recommended
	/// power. Example with a recommendation of 10: power 7 gives red (10 &gt; 9), power 8 or 9
	/// gives yellow, and power 10 or more gives green.
	/// </summary>
	void SetSimpleWeaponButton(int recommendedPower, WeaponItem weapon, UISprite background)
	{
		int playerPower = weapon.WeaponPower;
		if (recommendedPower > playerPower + redIconThreshold)
		{
			background.color = PredefinedColor.GetColor(PredefinedColor.COLOR.RED);
		}
		else if (mission.RecommendedWeaponPower > playerPower)
		{
			background.color = PredefinedColor.GetColor(PredefinedColor.COLOR.YELLOW);
		}
		else
		{
			background.color = PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN);
		}
	}

	public void CreateMissionView(ChallengeMission mission, ChallengeMissionSet set, List<ChallengeMission> missionsArray)
	{
		// Logs which argument is null, together with a stack trace.
		if (mission == null || mission.Equals(null) || set == null || set.Equals(null) || missionsArray == null || missionsArray.Equals(null))
		{
			DDebug.LogError("CreateMissionView() parameter is null: mission=" + (mission == null) + ", set=" + (set == null) + ", missionsArray=" + (missionsArray == null) + ". StackTrace = " + StackTraceUtility.ExtractStackTrace(), LogTags.defaultTag);
		}
		this.mission = mission;
		this.set = set;
		this.missionsArray = missionsArray;
		// Resetting the shared loading flag here re-enables PlayMission each time a card is built.
		lastViewedMission = mission;


		missionLoading = false;

		missionName.text = mission.LocalizedName;
		if (weaponTrialTimer != null)
			weaponTrialTimer.gameObject.SetActive(false);

		if (mission.missionSet.world == ChallengeMissionSet.World.desert && mission == mission.missionSet.sniper[0] && !mission.Locked && !mission.Finished)
		{
			ShowPlayHint();
		}



		// Needs this.mission, so it must run after the fields above are assigned.
		SetWeaponIcons();

		// A locked spec op or sniper mission shows a generic localized title while its set's first
		// primary mission is still locked. A boss keeps its own name.
		if (mission.Locked)
		{
			if (mission.missionType == ChallengeMission.Type.boss)
			{
				missionName.text = (mission.LocalizedName);
			}
			else if (mission.missionType == ChallengeMission.Type.specOp && mission.missionSet.missions[0].Locked)
			{
				missionName.text = Localization.Get("missionpanelspecops", true);
			}
			else if (mission.missionType == ChallengeMission.Type.sniper && mission.missionSet.missions[0].Locked)
			{
				missionName.text = Localization.Get("missionpanelsniper", true);
			}
		}

		if (mission.missionType != ChallengeMission.Type.boss && progress)
		{
			if (mission.missionType == ChallengeMission.Type.primary)
			{
				// The bracketed hex tag colours the text and [-] ends the colour. Example:
				// missionIndex 2 in a set of 10 primary missions shows "3/10" and fills the bar 3
				// of 10.
				missionCounter.text = "[F67B01] " + Localization.Get("mapprimary", true) + " " + (mission.missionIndex + 1) + "/" + mission.missionSet.missions.Count + "[-]";
				progress.SetProgressBar(mission.missionIndex + 1, mission.missionSet.missions.Count);

				float val = mission.missionIndex + (1 / mission.missionSet.missions.Count);
				// The persisted value is written only when it differs from the stored one. A
				// missing key reads as -1.
				if (Galnovia.PersistentData.GetFloat("ProgressBarUnderMissionName", -1f) != val)
				{
					Galnovia.PersistentData.SetFloat("ProgressBarUnderMissionName", val);
				}
			}
			else if (mission.missionType == ChallengeMission.Type.specOp)
			{
				missionCounter.text = "[F67B01] " + Localization.Get("mapspecops", true) + " " + (mission.missionIndex + 1) + "/" + mission.missionSet.specOps.Count + "[-]";
				progress.SetProgressBar(mission.missionIndex + 1, mission.missionSet.specOps.Count);
			}
			else if (mission.missionType == ChallengeMission.Type.sniper)
			{
				missionCounter.text = "[F67B01] " + Localization.Get("mapsniper", true) + " " + (mission.missionIndex + 1) + "/" + mission.missionSet.sniper.Count + "[-]";
				progress.SetProgressBar(mission.missionIndex + 1, mission.missionSet.sniper.Count);
			}
			else
			{
				// Any other type shows a full bar and no counter. A weapon trial also shows its
				// timer.
				if (mission.missionType == ChallengeMission.Type.weaponTrial && weaponTrialTimer != null)
					weaponTrialTimer.gameObject.SetActive(true);
				missionCounter.text = string.Empty;
				progress.SetProgressBar(1, 1);
			}


		}
		else
		{
			missionCounter.text = string.Empty;

			WeaponItem weapon = EquipmentManager.Instance.GetPrimaryWeapon();
			WeaponItem secondaryWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
			if (weapon == null || weapon.WeaponPower < secondaryWeapon.weaponBasePower)
			{
				weapon = secondaryWeapon;
			}
		}
		missionRecommendedPower.text = mission.RecommendedWeaponPower.ToString();

		if (rewardGroup)
		{
			rewardGroup.SetActive(true);

		}

		if (!mission.IsSurvivalOrWeaponTrial)
		{
			// A finished mission shows only its main reward and hides the XP label.
			if (mission.Finished)
			{
				rewardCounter.text = mission.GetMainReward().ToString();
				xpCounterLabel.gameObject.SetActive(false);
			}
			else
			{
				// An unfinished mission adds rewardForStar for each star not yet earned. Example:
				// main reward 100 and rewardForStar 25 with neither star earned shows 150.
				int extraReward = 0;

				if (!mission.HasStarHeadshots)
				{
					extraReward += set.rewardForStar;
				}
				if (!mission.HasStarHealth)
				{
					extraReward += set.rewardForStar;
				}

				rewardCounter.text = (mission.GetMainReward() + extraReward).ToString();
				xpCounterLabel.gameObject.SetActive(true);
				xpCounterLabel.text = mission.GetExpectedXP().ToString();
			}
		}
		else
		{
			// Shows the "up to" maximum: the kill reward plus the headshot bonus, each times the
			// enemy count. Example: kill reward 5, headshot bonus 2 and 20 enemies gives 140.
			rewardCounter.text = (Localization.Get("upTo", true) + " " + (set.survivalRewardForKills * GameConsts.SURVIVAL_ENEMIES_COUNT + GameConsts.SURVIVAL_ENEMIES_COUNT * DailyChallengeController.headshotBonus));
			xpCounterLabel.gameObject.SetActive(false);
		}


		string bundleName = mission.SceneName.ToLower();



		// The scene counts as available when its set is not bundled, when it ships among the
		// streaming assets bundles, or when its bundle is already cached. Only then does the play
		// handler run the weapon checks.
		if (!mission.missionSet.IsBundled ||
			BundleDownloadManager.StreamingAssetsBundleNames.Contains(bundleName) ||
			AssetBundleManager.IsBundleCached(bundleName))
		{
			playOnlyButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
			{
				LastMissionPlayed = mission;

				// When a briefing panel exists, clicking opens it and skips every weapon check
				// below.
				if (briefing != null)
				{
					briefing.Show(mission, set, missionsArray);
				}

				else if (mission.missionType == ChallengeMission.Type.sniper)
				{
					// Looks for a sniper rifle in the secondary slot first, then in the primary
					// slot.
					WeaponItem sniperWeapon;
					sniperWeapon = EquipmentManager.Instance.GetSecondaryWeapon();

					if (sniperWeapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
					{
						sniperWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
						if (sniperWeapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
						{
							sniperWeapon = null;
						}
					}

					if (sniperWeapon == null)
					{
						PopupLoader.PopupDelegate<MissionWarningPopup> popupForSniper = delegate(MissionWarningPopup warning)
						{
							// The callback clicks the play button again, which reruns all of these
							// checks.
							warning.Show(MissionWarningPopup.PopupType.cannotPlay_armory, mission, set, () => playOnlyButton.SafeComponent<UIButtonDelegate>().ClickButton(), true);
						};

						PopupLoader.Instance.GetPopup(popupForSniper);
					}
					else if (mission.RecommendedWeaponPower > sniperWeapon.MaxWeaponPower)
					{
						PopupLoader.PopupDelegate<MissionWarningPopup> popupForSniper = delegate(MissionWarningPopup warning)
						{
							warning.Show(MissionWarningPopup.PopupType.canPlay_armory, mission, set, () => { PlayMission(); }, false);
						};

						PopupLoader.Instance.GetPopup(popupForSniper);
					}
					else if (mission.RecommendedWeaponPower > sniperWeapon.WeaponPower)
					{
						PopupLoader.PopupDelegate<MissionWarningPopup> popupForSniper = delegate(MissionWarningPopup warning)
						{
							warning.Show(MissionWarningPopup.PopupType.canPlay_upgrade, mission, set, () => { PlayMission(); }, false);
						};

						PopupLoader.Instance.GetPopup(popupForSniper);
					}
					else
					{
						PlayMission();
					}
				}
				else if (!mission.IsSurvivalOrWeaponTrial)
				{
					WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
					WeaponItem secondaryWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
					WeaponItem usableWeapon;
					// Chooses the weapon to compare with the recommendation. If exactly one weapon
					// is a sniper rifle, the other is used. If both or neither are, the stronger
					// one is used. Example: a sniper at 30 with a pistol at 20 is compared as 20.
					if (primaryWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE)
					{
						if (secondaryWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE)
						{
							usableWeapon = primaryWeapon.WeaponPower > secondaryWeapon.WeaponPower ? primaryWeapon : secondaryWeapon;
						}
						else
						{
							usableWeapon = secondaryWeapon;
						}
					}
					else
					{
						if (secondaryWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE)
						{
							usableWeapon = primaryWeapon;
						}
						else
						{
							usableWeapon = primaryWeapon.WeaponPower > secondaryWeapon.WeaponPower ? primaryWeapon : secondaryWeapon;
						}
					}

					int maxPower = Mathf.Max(primaryWeapon != null ? primaryWeapon.WeaponPower : 0, secondaryWeapon.WeaponPower);
					// Plays at once when the chosen weapon meets the recommendation. Otherwise a
					// warning popup decides between suggesting the armory and suggesting an
					// upgrade, and either choice continues into PlayMission.
					if (mission.RecommendedWeaponPower <= usableWeapon.WeaponPower)
					{
						PlayMission();
					}
					else
					{
						PopupLoader.PopupDelegate<MissionWarningPopup> popup = delegate(MissionWarningPopup warning)
						{
							int maxPrimaryPower = 0;
							if (primaryWeapon != null)
							{
								if (primaryWeapon.category != GearItem.GearItemCategory.PISTOL || primaryWeapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
								{
									maxPrimaryPower = primaryWeapon.MaxWeaponPower;
								}
							}

							int maxSecondaryPower = (primaryWeapon.category != GearItem.GearItemCategory.PISTOL || primaryWeapon.category != GearItem.GearItemCategory.SNIPER_RIFLE) ? 0 : secondaryWeapon.MaxWeaponPower;

							int maxUsablePower = Mathf.Max(maxPrimaryPower, maxSecondaryPower);

							if (maxUsablePower == 0)
							{
								maxUsablePower = Mathf.Max(primaryWeapon != null ? primaryWeapon.MaxWeaponPower : 0, secondaryWeapon.MaxWeaponPower);
							}

							// The armory popup is shown when the recommendation is above the
							// computed maximum power. Otherwise the upgrade popup is shown.
							if (mission.RecommendedWeaponPower > maxUsablePower)
							{
								warning.Show(MissionWarningPopup.PopupType.canPlay_armory, mission, set, () =>
								{
									PlayMission();
								});
							}
							else
							{
								warning.Show(MissionWarningPopup.PopupType.canPlay_upgrade, mission, set, () =>
								{
									PlayMission();
								});
							}
						};

						PopupLoader.Instance.GetPopup(popup);
					}


				}
				else
				{
					PlayMission();
				}
			};
		}
		else
		{
			playOnlyButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
			{
				LastMissionPlayed = mission;
				// The cache is checked again at click time, so a bundle that finished downloading
				// after the view was built plays directly.
				if (!AssetBundleManager.IsBundleCached(bundleName))
				{
					PopupLoader.PopupDelegate<ConfirmRejectMonit> downloadPopup = delegate(ConfirmRejectMonit confirm)
					{
						confirm.onConfirmClick = delegate(GameObject go)
						{
							// Confirming starts the mission bundle download and the world preload,
							// and turns on the download progress bar.
							AssetBundleManager.PreLoadAssetBundle(bundleName);
							BundleDownloadManager.Instance.PreloadWorld(set);
							DownloadProgressBar.ShowDownloader = true;
						};

						confirm.Show(Localization.Get("popupDownloadMissionHeader", true), Localization.Get("popupDownloadMissionDsc", true), false);
					};

					PopupLoader.Instance.GetPopup(downloadPopup);
				}
				else
				{
					PlayMission();
				}
			};
		}

		// When a briefing panel exists, it is shown as soon as the view is built, not only on
		// click.
		if (briefing != null)
		{
			briefing.Show(mission, set, missionsArray);
		}
	}

	/// <summary>
	/// The primary weapon may be null, and then its button is left untouched. The secondary button
	/// is always repainted.
	/// </summary>
	void SetWeaponIcons()
	{
		WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
		if (primaryWeapon != null)
			SetWeaponButton(this.mission.RecommendedWeaponPower, primaryWeapon, primaryPower, primaryPowerBg, primaryIcon);

		WeaponItem secondaryWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
		SetWeaponButton(this.mission.RecommendedWeaponPower, secondaryWeapon, secondaryPower, secondaryPowerBg, secondaryIcon);
	}

	/// <summary>
	/// Uses the mission and set stored by CreateMissionView, with no in-mission flag and with the
	/// delayed load.
	/// </summary>
	public bool PlayMission()
	{
		return PlayMission(mission, set);
	}

	/// <summary>
	/// Returns true only when a scene load has been scheduled. The checks run in this order: weapon
	/// trial bundles, equipped weapon bundles, the loading flag, the weapon trial cooldown, then
	/// energy. Only after all pass is energy spent or the trial timer reset.
	/// </summary>
	public static bool PlayMission(ChallengeMission mission, ChallengeMissionSet set, bool pIsInMission = false, bool delay = true)
	{
		string internetrequiredheader = "internetRequiredHeader";

		//Checks if weapons bundles are downloaded. If not, will download them
		if (mission.missionType == ChallengeMission.Type.weaponTrial && !AssetBundleManager.AreWeaponBundlesCached() && !Application.isEditor)
		{
			PopupLoader.PopupDelegate<ConfirmRejectMonit> weaponsDownloadPopup2 = delegate(ConfirmRejectMonit confirm)
			{
				confirm.onConfirmClick = delegate(GameObject go)
				{

					BundleDownloadManager.Instance.PreloadWeapons();
					DownloadProgressBar.ShowDownloader = true;
				};

				confirm.Show(Localization.Get("downloadweaponbundleheader", true), Localization.Get("downloadAllWeaponBundlesDesc", true), false);
			};

			PopupLoader.Instance.GetPopup(weaponsDownloadPopup2);
			return false;
		}

		// Bundle names are "weapon_" plus the lowercased item key. In the editor a missing bundle
		// is let through.
		if (!AssetBundleManager.IsBundleCached("weapon_" + EquipmentManager.Instance.GetPrimaryWeapon().itemKey.ToLower()) || !AssetBundleManager.IsBundleCached("weapon_" + EquipmentManager.Instance.GetSecondaryWeapon().itemKey.ToLower()))
		{
			if (!Application.isEditor)
			{
				PopupLoader.PopupDelegate<ConfirmMonit> weaponsBundleNotDowmQuipped = delegate(ConfirmMonit confirmMonit)
				{
					confirmMonit.Show(Localization.Get(internetrequiredheader, true), Localization.Get("downloadWeaponBundleDesc", true), Localization.Get("okbutton", true), false);
					confirmMonit.SetConfirmButtonColor(PredefinedColor.GetColor(PredefinedColor.COLOR.NAVI_BUTTONS));
				};

				PopupLoader.Instance.GetPopup(weaponsBundleNotDowmQuipped);
				return false;
			}
		}

		if(!missionLoading)
		{
			// The flag is set before the remaining checks, so each failing check below must clear
			// it before returning.
			missionLoading = true;

			if (mission.missionType == ChallengeMission.Type.weaponTrial && WeaponTrialMissionTimer.TimeUntilNextMission > 0)
			{
				missionLoading = false;
				return false;
			}

			if (DailyChallengeController.GetCurrentEnergy() < mission.energyRequired && mission.missionType != ChallengeMission.Type.weaponTrial)
			{
				if (pIsInMission)
				{
					PopupLoader.PopupDelegate<NotEnoughEnergyPopup> energy = delegate (NotEnoughEnergyPopup popup)
					{
						popup.Show(mission.energyRequired);
					};
					PopupLoader.Instance.GetPopup(energy);
				}
				else
				{
					PopupLoader.PopupDelegate<NotEnoughEnergyPopup> energy = delegate (NotEnoughEnergyPopup popup)
					{
						popup.Show(mission.energyRequired);
					};
					PopupLoader.Instance.GetPopup(energy);
				}
				missionLoading = false;
				return false;
			}

			// Energy is spent now, before the delayed load runs. A weapon trial restarts its
			// cooldown timer instead.
			if (mission.missionType != ChallengeMission.Type.weaponTrial)
			{
				DailyChallengeController.UseEnergy(mission.energyRequired);
			}
			else
			{
				WeaponTrialMissionTimer.ResetTimer();
			}

			ChallengeMissionSetSlot.CurrentMission = mission;
			ChallengeMissionSetSlot.CurrentSet = set;

			// Loads the challenge and resets the score. When replaying from inside a mission it
			// skips the movie. It then stores the checkpoint and scene, announces the mission and
			// loads its scene. The loading flag is cleared only after LoadScene.
			Call.Delegate loadMissionAfterDelay = delegate
			{
				if (set != null && mission != null)
				{

					MonoSingleton<ChallengeBalance>.instance.LoadChallenge(mission, set);
					if (ScoreManager.Instance != null)
					{
						ScoreManager.Instance.Reset();
					}

					if (pIsInMission)
					{
						UserPreferences.SkipMovie = true;
					}

					UserPreferences.SelectedCheckpointName = mission.CheckpointName;
					UserPreferences.ChallengeMissionLevelName = mission.SceneName;

					Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionSelected", mission);
					Evt.Dispatch("StartedLoadingMission");

					SceneLoader.Instance.LoadScene(mission.SceneName);
					missionLoading = false;
				}
				else
				{
					DDebug.LogError("Set (" + set + ") or Mission(" + mission + ") is null!", LogTags.defaultTag);
				}
			};

			if (delay)
			{
				// Blocks the menu screen, then loads after one second. While blocked, the Animate
				// methods return false.
				MenuScreenBlocker.Block();
				Delayed.Call(1f, loadMissionAfterDelay);
			}
			else
			{
				loadMissionAfterDelay();
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns true only if the trigger is assigned and the menu screen is not blocked.
	/// </summary>
	public bool AnimateCompleted()
	{
		if (!MenuScreenBlocker.IsBlocked)
		{
			if (completedTrigger)
			{
				completedTrigger.Trigger();
				return true;
			}
			return false;
		}
		return false;
	}

	public bool AnimateSpecOpsUnlocked()
	{
		if (!MenuScreenBlocker.IsBlocked)
		{
			if (newSpecOpsTrigger)
			{
				newSpecOpsTrigger.Trigger();
				return true;
			}
			return false;
		}
		return false;
	}

	public bool AnimateBossUnlocked()
	{
		if (!MenuScreenBlocker.IsBlocked)
		{
			if (bossUnlockedTrigger)
			{
				bossUnlockedTrigger.Trigger();
				return true;
			}
			return false;
		}
		return false;
	}

	public void ShowPlayHint()
	{
	}

	/// <summary>
	/// Path.AltDirectorySeparatorChar is '/', so the path becomes "Prefabs/GUI/items/".
	/// </summary>
	public static char sep = Path.AltDirectorySeparatorChar;
	public static string pathToNametags = "Prefabs" + sep + "GUI" + sep + "items" + sep;
}
