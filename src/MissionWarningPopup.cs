/*
 * Shows a warning before a challenge mission when the player's weapon power falls short of the
 * mission's recommended power, offering to upgrade, buy, or equip a weapon instead. Show takes one
 * of three popup types, resets every panel and button, and then calls the ShowWeapon…Panel
 * methods, which fill one panel each and return the weapon they picked. Show uses those return
 * values to choose which panels appear and where they sit. It then wires the back, play and
 * arsenal buttons and activates the popup. Buy buttons go through BuyWeapon, which chains
 * confirmation, purchase and slot-selection popups. Hide plays the closing animation and runs
 * OnOutroFinish, which shows the next queued popup.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections;
using AssetBundles;
using Galnovia.AnimEngine;

public class MissionWarningPopup : AbstractPopup
{
    /// <summary>
    /// Horizontal panel slots in local space. One panel alone sits at the centre (260). Two panels
    /// sit at the left (0) and the right (530).
    /// </summary>
    private const float rightPanelPosition = 530f;
    private const float leftPanelPosition = 0f;
    private const float centerPanelPosition = 260f;

    /// <summary>
    /// Selects which panel layout Show builds. The canPlay types keep the play button. The
    /// cannotPlay type swaps it for the arsenal button.
    /// </summary>
    public enum PopupType {
        canPlay_upgrade,
        canPlay_armory,
        cannotPlay_armory
    }

    [HideInInspector]
    public ChallengeMission mission;
    [HideInInspector]
    public ChallengeMissionSet set;

    public GameObject backButton;

    #region Buttons and buttons containers
    public UIWeaponUpgradeMapButton upgradeButton, secondaryUpgradeButton;
    public GameObject buyButtonNormal, buyButtonSniperRequired, buyButtonBasic, playButton, arsenalButton, equipButton, weakWeaponLabel, orLabel;
    #endregion

    #region Upgrade panel
    public GameObject upgradePanel;
    public int weaponIconMaxWidth = 560;
    public int weaponIconMaxHeight = 290;

    public UILabel
        upgradePanelTotalPower,
        upgradePanelTotalPowerMax,
        upgradePanelTotalPowerRequired,
        upgradePanelWeaponName;

    public UITexture upgradePanelWeaponIcon;
    #endregion

    #region Buy panel
    public GameObject buyPanel;

    public UILabel
         buyPanelTotalPower,
         buyPanelTotalPowerMax,
         buyPanelWeaponName,
         buyPanelWorldName,
         buyPanelWeaponPrice;

    public GameObject
           buyPanelSoftIcon,
           buyPanelHardIcon;

    public UITexture buyPanelWeaponIcon;
    #endregion

    #region Sniper required panel
    public GameObject sniperRequiredPanel;

    public UILabel
        sniperRequiredTotalPower,
        sniperRequiredTotalPowerMax,
        sniperRequiredWeaponName,
        sniperRequiredWeaponPrice;

    public GameObject
           sniperRequiredSoftIcon,
           sniperRequiredHardIcon;

    public UITexture sniperRequiredWeaponIcon;
    #endregion

    #region Buy basic panel
    public GameObject buyBasicPanel;

    public UILabel
         buyBasicPanelTotalPower,
         buyBasicPanelTotalPowerMax,
         buyBasicPanelTotalPowerRequired,
         buyBasicPanelWeaponName,
         buyBasicPanelWeaponPrice;

    public GameObject
           buyBasicPanelSoftIcon,
           buyBasicPanelHardIcon;

    public UITexture buyBasicPanelWeaponIcon;
    #endregion

    #region Equip panel
    public GameObject equipPanel;

    public UILabel
         equipPanelTotalPower,
         equipPanelTotalPowerMax,
         equipPanelTotalPowerRequired,
         equipPanelWeaponName;

    public UITexture equipPanelWeaponIcon;
    #endregion

    public AnimationClip animationClip;

    /// <summary>
    /// Analytics name reported when the intro and outro finish. Each case of Show's switch
    /// overwrites it.
    /// </summary>
    private string _currPopupName = "MissionWarningPopupNoName";

    /// <summary>
    /// playMissionAction is only used by the equip panel's button. A popup restored from the queue
    /// through ShowDequeuedPopup gets null here, because that path passes just the type, mission
    /// and set.
    /// </summary>
    public void Show(PopupType popupType, ChallengeMission mission, ChallengeMissionSet set, System.Action playMissionAction = null, bool queue = false)
    {
        // The three values after queue are the ones ShowDequeuedPopup unpacks in the same order.
        // When the base call returns false, nothing is built or shown.
        if (!base.Show(queue, popupType, mission, set))
            return;
        
        this.mission = mission;
        this.set = set;

        // Every panel and button that a case may switch on is reset first, so that panels from an
        // earlier Show do not stay visible. Each case below then turns on only what it needs.
        upgradePanel.SetActive(false);
        buyPanel.SetActive(false);
        buyBasicPanel.SetActive(false);
        sniperRequiredPanel.SetActive(false);
        equipPanel.SetActive(false);
        playButton.SetActive(false);
        arsenalButton.SetActive(false);
        weakWeaponLabel.SetActive(true);
        secondaryUpgradeButton.gameObject.SetActive(true);

        switch (popupType) 
        {
            // The upgrade panel is always shown. A random weapon one tier above the set is offered
            // beside it when one exists, with the "or" label between the two.
            case PopupType.canPlay_upgrade:
                ShowWeaponUpgradePanel(mission, set);
                WeaponItem mostExpensiveBuyWeapon = ShowWeaponBuyPanel(mission, set);

                // With no tier weapon to offer, the upgrade panel moves to the centre slot alone.
                if (mostExpensiveBuyWeapon == null)
                {
                    upgradePanel.transform.localPosition = new Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    orLabel.SetActive(false);
                }
                else
                {
                    upgradePanel.transform.localPosition = new Vector3(leftPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    // The buy panel copies the upgrade panel's y and z so both panels line up on
                    // one row. The other placements below do the same.
                    buyPanel.transform.localPosition = new Vector3(rightPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    orLabel.SetActive(true);
                }

                playButton.SetActive(true);

                _currPopupName = "MissionWarningCanPlay_upgrade";

                break;

            // Buying comes first here. When no tier weapon exists, the upgrade panel is the only
            // fallback.
            case PopupType.canPlay_armory:
                mostExpensiveBuyWeapon = ShowWeaponBuyPanel(mission, set);
                orLabel.SetActive(false);

                if (mostExpensiveBuyWeapon == null)
                {
                    ShowWeaponUpgradePanel(mission, set);
                    upgradePanel.transform.localPosition = new Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                }
                else
                {
                    // Offers the weakest locked weapon that meets the recommended power as a
                    // cheaper alternative to the tier weapon.
                    WeaponItem cheapestBuyWeapon = ShowBasicBuyPanel(mission, set);

                    // When there is no cheaper weapon, or it is the same item as the tier weapon
                    // (same itemKey), the basic panel is hidden again so the weapon is not offered
                    // twice. The buy panel then moves to the centre.
                    if (cheapestBuyWeapon == null || cheapestBuyWeapon.itemKey == mostExpensiveBuyWeapon.itemKey)
                    {
                        buyBasicPanel.SetActive(false);
                        
                        buyPanel.transform.localPosition = new Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    }
                    else
                    {
                        orLabel.SetActive(true);

                        buyPanel.transform.localPosition = new Vector3(rightPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                        buyBasicPanel.transform.localPosition = new Vector3(leftPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    }
                }
                playButton.SetActive(true);

                _currPopupName = "MissionWarningCanPlay_armory";

                break;

            // The player cannot play yet, so the choice depends on whether the best unlocked
            // sniper rifle can ever reach the recommended power.
            case PopupType.cannotPlay_armory:

                    // The name is spelled as it stands.
                    var recomendedWeapon = EquipmentManager.Instance.BestUnlockedSniperRifle();

                    //HAVE TO BUY
                    if (recomendedWeapon == null || recomendedWeapon.MaxWeaponPower < mission.RecommendedWeaponPower)
                    {
                        // The owned rifle cannot reach the recommended power, or none is unlocked,
                        // so the weakest sniper rifle that does reach it is offered for sale. If
                        // none exists, the upgrade panel is shown centred instead.
                        recomendedWeapon = ShowWeaponSniperRequiredPanel(mission, set);

                        if (recomendedWeapon == null)
                        {
                            ShowWeaponUpgradePanel(mission, set);
                            upgradePanel.transform.localPosition = new Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                        }
                        else
                        {
                            sniperRequiredPanel.transform.localPosition = new Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                        }
                    }
                    else
                    {
                        // The owned rifle can reach the recommended power, so only equipping it is
                        // offered.
                        ShowWeaponEquipPanel(mission, set, playMissionAction);
                        equipPanel.transform.localPosition = new Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    }

                    // The play button stays off from the reset above. In this layout the arsenal
                    // button replaces it, and the secondary upgrade button and the weak-weapon
                    // label are hidden.
                    orLabel.SetActive(false);
                    arsenalButton.SetActive(true);
                    secondaryUpgradeButton.gameObject.SetActive(false);
                    weakWeaponLabel.SetActive(false);

                _currPopupName = "MissionWarningCannotPlay_armory";

                break;

            default:

                _currPopupName = "MissionWarningPopupNoName";

                break;
        }

        // The intro plays at 1.2 speed, and its end calls OnIntroFinish, which shows the weapon
        // icons and reports analytics. Without a clip, Show itself never calls OnIntroFinish.
        if(animationClip)
        {
            UIClipAnimation popupAnimation = gameObject.SafeComponent<UIClipAnimation>();

            popupAnimation.SetAnimationParams(animationClip, this.gameObject, speed: 1.2f);
            popupAnimation.OnFinished = () =>
            {
                OnIntroFinish();
            };
            popupAnimation.Play();
        }

        // Handlers are assigned rather than added, so showing the popup again replaces them
        // instead of stacking them. Each button blinks first and acts only when the blink
        // finishes.
        backButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            var spriteBlink = backButton.SafeComponent<UISpriteBlink>();
            spriteBlink.SetAnimationParams();
            spriteBlink.OnFinished = () => { Hide(); };
            spriteBlink.Play();
        };

        playButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            var spriteBlink = playButton.SafeComponent<UISpriteBlink>();
            spriteBlink.SetAnimationParams();
            spriteBlink.OnFinished = () =>
            {
                // Starts the mission through the mission slot object, not through this class's
                // PlayMission.
                ChallengeMissionSlot.instance.PlayMission();
                Hide();
            };
            spriteBlink.Play();
        };

        arsenalButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            var spriteBlink = arsenalButton.SafeComponent<UISpriteBlink>();
            spriteBlink.SetAnimationParams();
            spriteBlink.OnFinished = () =>
            {
                // The popup hides before the armory opens on the first sniper rifle that has the
                // recommended power.
                Hide();

                ShowArmoryTabButton.ShowFirstSniperRifleWithPower(mission.RecommendedWeaponPower);
            };
            spriteBlink.Play();
        };
        
        // The popup is activated only after the panels and handlers are set. The show event is
        // dispatched last.
        gameObject.SetActive(true);

        Evt.Dispatch(WARNING_POPUP_SHOW_EVENT);
    }

    /// <summary>
    /// Chooses which equipped weapon to offer for upgrading and fills the upgrade panel with it. In
    /// every branch, upgradePistol ends up true exactly when the primary weapon is picked, and both
    /// upgrade buttons get the same value.
    /// </summary>
    public void ShowWeaponUpgradePanel(ChallengeMission mission, ChallengeMissionSet set)
    {
        WeaponItem bestWeapon = null;

        // Sniper missions always use the current sniper rifle. The pistol flag is set by comparing
        // that rifle with the primary weapon.
        if (mission.missionType == ChallengeMission.Type.sniper)
        {
            bestWeapon = EquipmentManager.Instance.CurrentSniperRifle();
            upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = (bestWeapon == EquipmentManager.Instance.GetPrimaryWeapon());
        }
        else
        {
            //IF THE PRIMARY AND SECONDARY WEAPON IS A SNIPER TAKE THE STRONGEST ONE
            if (EquipmentManager.Instance.GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
            {
                if (EquipmentManager.Instance.GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
                {
                    // If both weapons are sniper rifles, the one with the higher current
                    // WeaponPower wins. A tie picks the primary weapon.
                    if (EquipmentManager.Instance.GetSecondaryWeapon().WeaponPower > EquipmentManager.Instance.GetPrimaryWeapon().WeaponPower)
                    {
                        bestWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
                        upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = false;
                    }
                    else
                    {
                        bestWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
                        upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = true;
                    }
                }
                else
                {
                    bestWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
                    upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = false;
                }
            }
            else
            {
                if (EquipmentManager.Instance.GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
                {
                    bestWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
                    upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = true;
                }
                else
                {
                    //IF THERE IS NO SNIPER, CHECK AGAIN THE RECOMMENDED POWER 
                    if ((EquipmentManager.Instance.GetSecondaryWeapon().MaxWeaponPower > mission.RecommendedWeaponPower && EquipmentManager.Instance.GetSecondaryWeaponPower() >= EquipmentManager.Instance.GetPrimaryWeaponPower())
                     || EquipmentManager.Instance.GetPrimaryWeapon().category == GearItem.GearItemCategory.PISTOL)
                    {
                        bestWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
                        upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = false;
                    }
                    else
                    {
                        bestWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
                        upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = true;
                    }
                }
            }
        }

        // The upgrade and equip panels preview the weapon with its equipped skin. The buy panels
        // pass null for the skin.
        WeaponSkin weaponSkin = PersistentDataAccessors.GetEquippedSkinItem(bestWeapon);

        upgradePanel.SetActive(true);

        upgradePanelTotalPower.text = bestWeapon.WeaponPower.ToString();
        // The label reads as "current / max", for example "45" next to "/ 120".
        upgradePanelTotalPowerMax.text = "/ " + bestWeapon.MaxWeaponPower;
        upgradePanelTotalPowerRequired.text = mission.RecommendedWeaponPower.ToString();
        upgradePanelWeaponName.text = bestWeapon.gearName;

        upgradePanelWeaponIcon.alpha = 1f;
        GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(
            upgradePanelWeaponIcon.gameObject,
            bestWeapon,
            3.3f,
            WeaponPreviewType.WeaponProperties,
			weaponSkin,
            13
        );

        // One handler is shared by both upgrade buttons. It blinks the main upgrade button, even
        // when the secondary one is clicked, and then hides the popup.
        upgradeButton.gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = secondaryUpgradeButton.gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            var spriteBlink = upgradeButton.gameObject.SafeComponent<UISpriteBlink>();
            spriteBlink.SetAnimationParams();
            spriteBlink.OnFinished = () => { Hide(); };
            spriteBlink.Play();
        };
    }
    /// <summary>
    /// Shows the current sniper rifle with its power against the mission's recommended power, and
    /// offers to equip it.
    /// </summary>
    public void ShowWeaponEquipPanel(ChallengeMission mission, ChallengeMissionSet set, System.Action playMissionAction = null)
    {
        WeaponItem bestWeapon = EquipmentManager.Instance.CurrentSniperRifle();
        WeaponSkin weaponSkin = PersistentDataAccessors.GetEquippedSkinItem(bestWeapon);

        equipPanel.SetActive(true);

        equipPanelTotalPower.text = bestWeapon.WeaponPower.ToString();
        equipPanelTotalPowerMax.text = "/ " + bestWeapon.MaxWeaponPower;
        equipPanelTotalPowerRequired.text = mission.RecommendedWeaponPower.ToString();
        equipPanelWeaponName.text = bestWeapon.gearName;

        equipPanelWeaponIcon.alpha = 1f;
        GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(
            equipPanelWeaponIcon.gameObject,
            bestWeapon,
            3.3f,
            WeaponPreviewType.WeaponProperties,
			weaponSkin,
            13
        );

        equipButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            // The rifle is written into the "pistol" slot as soon as the button is clicked, before
            // the blink. After the blink, the popup hides and, when one was given,
            // playMissionAction runs.
            PersistentDataAccessors.EquipItemToSlot("pistol", bestWeapon.itemKey);
            var spriteBlink = equipButton.SafeComponent<UISpriteBlink>();
            spriteBlink.SetAnimationParams();
            spriteBlink.OnFinished = () =>
            {
                Hide();
                if (playMissionAction != null)
                {
                    playMissionAction();
                }
            };
            spriteBlink.Play();
        };
    }
    /// <summary>
    /// Returns null without touching the panel when no sniper rifle reaches the recommended power.
    /// Show relies on that null to fall back to the upgrade panel.
    /// </summary>
    public WeaponItem ShowWeaponSniperRequiredPanel(ChallengeMission mission, ChallengeMissionSet set)
    {
        // The cast with as yields null if the returned item is not a WeaponItem, which leads to
        // the same fallback.
        var weapon = EquipmentManager.Instance.GetWeakestWithTotalPower(mission.RecommendedWeaponPower, 
            GearItem.GearItemCategory.SNIPER_RIFLE) as WeaponItem;

        if (weapon != null)
        {
            sniperRequiredPanel.SetActive(true);

            sniperRequiredWeaponIcon.alpha = 1f;
            GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(
                sniperRequiredWeaponIcon.gameObject,
                weapon,
                3.3f,
                WeaponPreviewType.WeaponProperties,
                null,
                13
            );

            sniperRequiredTotalPower.text = weapon.WeaponPower.ToString();
            sniperRequiredTotalPowerMax.text = "/ " + weapon.MaxWeaponPower;
            sniperRequiredWeaponName.text = weapon.gearName;
            sniperRequiredWeaponPrice.text = weapon.Price.ToString();

            // Exactly one currency icon is active: soft when the weapon is priced in soft
            // currency, hard otherwise.
            sniperRequiredSoftIcon.SetActive(weapon.CurrencyTypeIsSoft);
            sniperRequiredHardIcon.SetActive(!weapon.CurrencyTypeIsSoft);

            // The handler captures this call's weapon. A later Show replaces it along with the
            // weapon.
            buyButtonSniperRequired.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
            {
                BuyWeapon(weapon);
            };
        }
        return weapon;
    }
    /// <summary>
    /// Finds the weakest locked weapon that meets the recommended power, limited to sniper rifles
    /// for sniper missions. It fills the basic buy panel and returns that weapon, or null when none
    /// matches.
    /// </summary>
    public WeaponItem ShowBasicBuyPanel(ChallengeMission mission, ChallengeMissionSet set)
    {
        WeaponItem weakest = null;

        if (mission.missionType == ChallengeMission.Type.sniper)
        {
            weakest = EquipmentManager.Instance.GetWeakestLockedSniperRifleWithTotalPower(mission.RecommendedWeaponPower) as WeaponItem;
        }
        else
        {
            weakest = EquipmentManager.Instance.GetWeakestLockedWeaponWithTotalPower(mission.RecommendedWeaponPower) as WeaponItem;
        }

        if (weakest != null)
        {
            buyBasicPanel.SetActive(true);

            buyBasicPanelTotalPower.text = weakest.WeaponPower.ToString();
            buyBasicPanelTotalPowerMax.text = "/ " + weakest.MaxWeaponPower;
            buyBasicPanelTotalPowerRequired.text = mission.RecommendedWeaponPower.ToString();
            buyBasicPanelWeaponName.text = weakest.gearName;

            buyBasicPanelWeaponIcon.alpha = 1f;

            GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(
                buyBasicPanelWeaponIcon.gameObject,
                weakest,
                3.3f,
                WeaponPreviewType.WeaponProperties,
                null,
                13
            );

            buyBasicPanelWeaponPrice.text = weakest.Price.ToString();
            buyBasicPanelSoftIcon.SetActive(weakest.CurrencyTypeIsSoft);
            buyBasicPanelHardIcon.SetActive(!weakest.CurrencyTypeIsSoft);

            buyButtonBasic.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
            {
                BuyWeapon(weakest);
            };
        }
        return weakest;
    }
    /// <summary>
    /// Picks a random weapon from the tier above the set's. For example, a set with weaponTier 2
    /// asks for tier 3, limited to sniper rifles on sniper missions. Because the pick is random,
    /// repeated Shows may offer different weapons.
    /// </summary>
    public WeaponItem ShowWeaponBuyPanel(ChallengeMission mission, ChallengeMissionSet set)
    {
        WeaponItem strongest = null;

        if (mission.missionType == ChallengeMission.Type.sniper)
        {
            strongest = EquipmentManager.Instance.GetRandomWeaponWithTier(set.weaponTier + 1, GearItem.GearItemCategory.SNIPER_RIFLE) as WeaponItem;
        }
        else
        {
            strongest = EquipmentManager.Instance.GetRandomWeaponWithTier(set.weaponTier + 1) as WeaponItem;
        }

        if (strongest != null)
        {
            buyPanel.SetActive(true);

            buyPanelWeaponIcon.alpha = 1f;
            GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(
                buyPanelWeaponIcon.gameObject,
                strongest,
                3.3f,
                WeaponPreviewType.WeaponProperties,
                null,
                13
            );

            buyPanelTotalPower.text = strongest.WeaponPower.ToString();
            buyPanelTotalPowerMax.text = "/ " + strongest.MaxWeaponPower;
            buyPanelWeaponName.text = strongest.gearName;
            // This panel also names the set, using the set's localization key.
            buyPanelWorldName.text = Localization.Get(set.missionNameLocalizationKey, true);
            buyPanelWeaponPrice.text = strongest.Price.ToString();
            buyPanelSoftIcon.SetActive(strongest.CurrencyTypeIsSoft);
            buyPanelHardIcon.SetActive(!strongest.CurrencyTypeIsSoft);

            buyButtonNormal.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
            {
                BuyWeapon(strongest);
            };
        }

        // A null return tells Show that no tier weapon exists, and Show changes its layout
        // accordingly.
        return strongest;
    }
    /// <summary>
    /// Loads the stored mission and set unless a bundle download is running or energy is short.
    /// Each of those cases shows its own popup and returns without hiding this one.
    /// </summary>
    public void PlayMission()
    {
        // Any progress value above -1 is treated as a download in progress. The progress is shown
        // as a rounded percentage, so 0.456 becomes "46%".
        if (AssetBundleManager.CheckProgress() > -1f)
        {
            PopupLoader.PopupDelegate<ConfirmMonit> popupHandler = delegate(ConfirmMonit confirmMonit)
            {
                string progress = Mathf.RoundToInt(AssetBundleManager.CheckProgress() * 100f) + "%";
                confirmMonit.Show(Localization.Get("downloadInProgressHeader", true), string.Format(Localization.Get("downloadInProgressDsc", true), progress), Localization.Get("okbutton", true), false);
                confirmMonit.SetConfirmButtonColor(PredefinedColor.GetColor(PredefinedColor.COLOR.NAVI_BUTTONS));
            };
            PopupLoader.Instance.GetPopup<ConfirmMonit>(popupHandler, null);
            return;
        }

        // Built here but run only after the energy check below passes and one second has elapsed.
        // It prepares the challenge, stores the checkpoint and scene names, and sets
        // UseAssetBundle.
        UnityHelpers.Call.Delegate loadChallenge = delegate
        {
            ChallengeBalance.instance.LoadChallenge(mission, set);
            if (ScoreManager.Instance != null)
            {
                ScoreManager.Instance.Reset(false);
            }
            UserPreferences.SelectedCheckpointName = mission.CheckpointName;
            UserPreferences.ChallengeMissionLevelName = mission.SceneName;
            UserPreferences.UseAssetBundle = true;

            // Bundle names are the lowercased scene name.
            string bundleName = mission.SceneName.ToLower();

            // A bundled set whose scene bundle is not cached asks for download confirmation first.
            // The level is not loaded in that case, and no energy is spent.
            if (!AssetBundleManager.IsBundleCached(bundleName) && set.IsBundled)
            {
                PopupLoader.PopupDelegate<ConfirmRejectMonit> confirmRejectPopupHandler = delegate(ConfirmRejectMonit confirm)
                {
                    confirm.onConfirmClick = delegate(GameObject go)
                    {
                        // Confirming only starts the bundle and world preloads and shows the
                        // download bar. The player has to start the mission again once the
                        // download is done.
                        AssetBundleManager.PreLoadAssetBundle(bundleName);
                        BundleDownloadManager.Instance.PreloadWorld(set, null);
                        DownloadProgressBar.ShowDownloader = true;
                    };
                    confirm.Show(Localization.Get("popupDownloadMissionHeader", true), Localization.Get("popupDownloadMissionDsc", true), false);
                };
                PopupLoader.Instance.GetPopup<ConfirmRejectMonit>(confirmRejectPopupHandler, null);
                return;
            }

            // Energy is spent just before the scene load, so none is taken when the download popup
            // returns early.
            DailyChallengeController.UseEnergy(mission.energyRequired);
            SceneLoader.Instance.LoadScene(mission.SceneName);
        };
        // This checks energy against the cost before anything is loaded. It runs before the
        // delayed load is scheduled.
        if (DailyChallengeController.GetCurrentEnergy() < mission.energyRequired)
        {
            PopupLoader.PopupDelegate<NotEnoughEnergyPopup> popupHandler2 = delegate(NotEnoughEnergyPopup energy)
            {
                energy.Show(mission.energyRequired);
            };
            PopupLoader.Instance.GetPopup<NotEnoughEnergyPopup>(popupHandler2, null);
            return;
        }
        // The menu is blocked for the one-second delay while this popup hides at once.
        MenuScreenBlocker.Block();
        UnityHelpers.Delayed.Call(1f, loadChallenge, null);
        Hide();
    }

    /// <summary>
    /// Opens slot selection for a newly bought weapon, passing the same callback for both of its
    /// outcomes, and hides this popup.
    /// </summary>
    private void ShowSlotSelection(WeaponItem weapon)
    {
        MenuPopups.SlotSelection.Show(
            weapon,
            () => this.Show(weapon),
            () => this.Show(weapon)
        );

        Hide();
    }
    /// <summary>
    /// Buys a weapon through a chain of popups. Slot selection opens only when BuyItem reports
    /// success, so a failed purchase leaves the player where they were.
    /// </summary>
    private void BuyWeapon(WeaponItem weapon)
    {
        // HAS MONEY IN ACCOUNT
        if (UserPreferences.HasMoneyForItem(weapon))
        {
            PopupLoader.PopupDelegate<ConfirmationPopup> onPopupLoaded = delegate (ConfirmationPopup popup)
            {
                // Runs when the purchase is confirmed.
                EvtDelegate onConfirmed = delegate ()
                {
                    if (PersistentDataAccessors.BuyItem(weapon))
                    {
                        ShowSlotSelection(weapon);
                    }
                };
                popup.Show(weapon, onConfirmed, null);
            };
            PopupLoader.Instance.GetPopup<ConfirmationPopup>(onPopupLoaded, null);
        }
        // NO MONEY, NEED A PURCHASE
        else
        {
            // Without enough money, a purchase popup for the weapon's price and currency comes
            // first. Only its confirmation opens the same buy confirmation as the branch above.
            PopupLoader.PopupDelegate<PurchasePopup> onPurchasePopupLoaded = delegate (PurchasePopup purchasePopup)
            {
                EvtDelegate onShopPreviewConfirmed = delegate ()
                {
                    EvtDelegate onConfirmed = delegate ()
                    {
                        if (PersistentDataAccessors.BuyItem(weapon))
                        {
                            ShowSlotSelection(weapon);
                        }
                    };

                    PopupLoader.PopupDelegate<ConfirmationPopup> onPopupLoaded = delegate (ConfirmationPopup popup)
                    {
                        popup.Show(weapon, onConfirmed, null);
                    };
                    PopupLoader.Instance.GetPopup<ConfirmationPopup>(onPopupLoaded, null);
                };
                purchasePopup.Show(weapon.Price, weapon.CurrencyTypeIsSoft, "SPECIAL_OFFER", onShopPreviewConfirmed, null, string.Empty);
            };
            PopupLoader.Instance.GetPopup<PurchasePopup>(onPurchasePopupLoaded, null);
        }
    }

    /// <summary>
    /// Holds the running icon-hiding coroutine, so that a second Hide can stop the first before
    /// starting a new one.
    /// </summary>
    private System.Collections.IEnumerator HidingWeaponsCoroutine;

    /// <summary>
    /// Hides the 3D weapon previews after the given delay. Hide uses 0.1 seconds.
    /// </summary>
    private System.Collections.IEnumerator HideForAWhileWeapons(float time)
    {
        yield return new WaitForSeconds(time);

        ShowOrHideWeapons(false);
    }
    /// <summary>
    /// Waits half a second, then resets the rotation of the first child of each preview holder that
    /// has any children.
    /// </summary>
    private System.Collections.IEnumerator ResetRotationForWeapons()
    {
        yield return new WaitForSeconds(0.5f);

        if (upgradePanel.gameObject.transform.childCount != 0)
        {
            upgradePanel.gameObject.transform.GetChild(0).transform.rotation = Quaternion.identity;
        }
        if (sniperRequiredWeaponIcon.gameObject.transform.childCount != 0)
        {
            sniperRequiredWeaponIcon.gameObject.transform.GetChild(0).transform.rotation = Quaternion.identity;
        }
        if (equipPanelWeaponIcon.gameObject.transform.childCount != 0)
        {
            equipPanelWeaponIcon.gameObject.transform.GetChild(0).transform.rotation = Quaternion.identity;
        }
        if (buyPanelWeaponIcon.gameObject.transform.childCount != 0)
        {
            buyPanelWeaponIcon.gameObject.transform.GetChild(0).transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Toggles all four preview holders together, but not the basic buy panel's icon.
    /// </summary>
    private void ShowOrHideWeapons(bool show)
    {
        buyPanelWeaponIcon.gameObject.SetActive(show);
        equipPanelWeaponIcon.gameObject.SetActive(show);
        sniperRequiredWeaponIcon.gameObject.SetActive(show);
        upgradePanelWeaponIcon.gameObject.SetActive(show);
    }

    /// <summary>
    /// With a clip, the popup stays active while the clip plays and the weapon previews are hidden
    /// 0.1 seconds in. When the clip finishes, the object is deactivated and the previews are
    /// re-enabled for the next Show, then OnOutroFinish runs. Without a clip, the popup deactivates
    /// at once.
    /// </summary>
    public override void Hide()
    {
        if(animationClip)
        {
            UIClipAnimation popupAnimation = gameObject.SafeComponent<UIClipAnimation>();

            popupAnimation.SetAnimationParams(animationClip, this.gameObject, speed: 1.2f, playBackwards: false);
            popupAnimation.OnFinished = () =>
            {
                gameObject.SetActive(false);

                ShowOrHideWeapons(true);

                OnOutroFinish();
            };
            popupAnimation.Play();

            if (HidingWeaponsCoroutine != null)
                StopCoroutine(HidingWeaponsCoroutine);

            HidingWeaponsCoroutine = HideForAWhileWeapons(0.1f);
            StartCoroutine(HidingWeaponsCoroutine);
        }
        else
        {
            gameObject.SetActive(false);

            OnOutroFinish();
        }
    }

    /// <summary>
    /// Reached from the intro animation's end. It makes the previews visible, reports the popup's
    /// analytics name and blocks the popup canvas.
    /// </summary>
    protected override void OnIntroFinish()
    {
        ShowOrHideWeapons(true);

        ReportPopupToAnalytics(_currPopupName);

        PopupCanvasBlocker.Block();
    }
    /// <summary>
    /// Undoes OnIntroFinish's canvas block and reports the close. Before the unblock, it
    /// unregisters this popup and lets any queued popup show.
    /// </summary>
    protected override void OnOutroFinish()
    {
        ReportPopupClosedToAnalytics(_currPopupName);

        UnregisterThisPopupDisplayed();

        AbstractPopup.ShowQueuedPopupIfNeeded();

        PopupCanvasBlocker.Unblock();
    }

    /// <summary>
    /// The alternate directory separator, which is '/' on the common platforms, so the path below
    /// reads "Prefabs/GUI/items/".
    /// </summary>
    public static char sep = System.IO.Path.AltDirectorySeparatorChar;

    public static string pathToNametags = "Prefabs" + sep + "GUI" + sep + "items" + sep;

    #region Logging events
    /// <summary>
    /// Dispatched at the end of every Show that the base call accepts.
    /// </summary>
    public static string WARNING_POPUP_SHOW_EVENT = "warningPopupShowEvent";
    #endregion

    /// <summary>
    /// Replays a queued Show. It only acts when exactly three values are stored, cast in the order
    /// Show passed them to base.Show, and it drops playMissionAction.
    /// </summary>
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null && showParams.Length == 3)
        {
            Show((PopupType)showParams[0], (ChallengeMission)showParams[1], (ChallengeMissionSet)showParams[2]);
        }
    }
}
