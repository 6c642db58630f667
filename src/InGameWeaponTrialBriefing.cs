/*
 * Pre-mission screen for a weapon trial that offers one random weapon and skin from a weighted
 * pool. Awake filters survivalWeapons and its parallel weight list down to weapons stronger than
 * the player's and not yet owned, relaxing the filter if it would leave nothing. Each OnEnable
 * draws a weighted weapon, avoiding a repeat when possible, picks a skin and fills the stat labels
 * and preview. The change button costs one hard currency, or opens a purchase popup, then fires
 * the "NewWeapon" animator trigger and locks itself until UnlockChangeWeaponButton is called. The
 * play button equips the drawn weapon with the player's primary weapon, waits for initialization
 * behind a loading notice and starts the mission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;
using System.Linq;
using Galnovia;

public class InGameWeaponTrialBriefing : MonoBehaviour 
{
    private const int targetWeaponIconWidth = 540;
    private const int maxWeaponIconHeight = 260;
    /// <summary>
    /// Hard-currency cost of one weapon change, checked before ChangeWeapon and passed to the
    /// purchase popup.
    /// </summary>
    private const int weaponChangePrice = 1;

	/// <summary>
	/// survivalWeapons and weaponChanceMultiplier are parallel: entry i of the second is the draw
	/// weight of weapon i, and removals hit both at the same index, so they must match in length.
	/// </summary>
	public List<WeaponItem> survivalWeapons;
    public List<int> weaponChanceMultiplier;
    
    public UIButtonDelegate playButton;
    public UIButtonDelegate changeWeaponButton;
    public UITexture weaponIcon;
    public UILabelExt weaponNameLabel;
    public UILabelExt weaponTierLabel;
    public UILabelExt firepowerLabel;
    public UILabelExt accuracyLabel;
    public UILabelExt firerateLabel;
    public UILabelExt clipSizeLabel;
    public UILabelExt reloadLabel;

    Animator animator;
    /// <summary>
    /// Set by ChangeWeapon and cleared only by UnlockChangeWeaponButton; while set, change presses
    /// are ignored.
    /// </summary>
    bool lockChangeWeaponButton;
    int newWeaponAnimHash;    
    WeaponItem selectedWeapon;
	WeaponSkin selectedWeaponSkin;
    string oldWeapon;
    /// <summary>
    /// Key of the previous draw, used to avoid offering the same weapon twice in a row.
    /// </summary>
    string lastRandomedWeapon;
    /// <summary>
    /// Makes the play button one-shot; it is never reset, so PlayMission runs at most once per
    /// instance.
    /// </summary>
    bool playButtonPressed = false;

    void Awake()
    {
        animator = GetComponent<Animator>();
        lastRandomedWeapon = string.Empty;
        lockChangeWeaponButton = false;
        newWeaponAnimHash = Animator.StringToHash("NewWeapon");
        oldWeapon = PersistentDataAccessors.GetEquippedItemInSlot("weapon");
        // Seeding with the secondary weapon's key makes the first draw avoid that weapon when
        // another is available.
        lastRandomedWeapon = EquipmentManager.Instance.GetSecondaryWeapon().itemKey;

        // Filtering happens in Awake, which runs before the first OnEnable draw.
        RemoveWeakerWeapons();
        
        playButton.onClickHandler = delegate ()
        {
            if (!playButtonPressed)
            {
                playButtonPressed = true;
                StartCoroutine(PlayMission());
            }
        };

        changeWeaponButton.onClickHandler = delegate ()
        {
            if (!lockChangeWeaponButton)
            {
                // With too little currency, the purchase popup is given ChangeWeapon as its
                // callback.
                if (UserPreferences.HardCurrency >= weaponChangePrice)
                {
                    ChangeWeapon();
                }
                else
                {
                    PopupLoader.PopupDelegate<PurchasePopup> del = delegate (PurchasePopup purchasePopup)
                    {
                        purchasePopup.Show(weaponChangePrice, false, "SurvivalWeaponSwitch", delegate () { ChangeWeapon(); });
                    };
                    PopupLoader.Instance.GetPopup(del);
                }
            }
        };
    }

    void OnEnable()
    {
        SetRandomItem();
    }

    IEnumerator PlayMission()
    {
        // The trial weapon and skin are stored in EquipmentManager's static fields before
        // equipping.
        EquipmentManager.TrialWeapon = selectedWeapon;
        EquipmentManager.TrialWeaponSkin = selectedWeaponSkin;

        WeaponItem secondWeapon = EquipmentManager.Instance.GetPrimaryWeapon();

        // Trial weapon first, then the primary weapon when there is one; the skin list holds only
        // the trial weapon's skin.
        var weaponsToBeSet = new List<WeaponItem>() { selectedWeapon };
        var skinsToBeSet = new List<WeaponSkin>() { selectedWeaponSkin };

        if (secondWeapon != null)
        {
            weaponsToBeSet.Add(secondWeapon);
        }

        MonoSingleton<PlayerManager>.instance.playerWeapon.SetEquippedWeapons(weaponsToBeSet, skinsToBeSet);

        ShowLoadingPopup();        
        // WaitUntil checks every frame, so the loading notice stays up until the player weapon
        // reports it is initialized.
        yield return new WaitUntil(() => MonoSingleton<PlayerManager>.instance.playerWeapon.Initialized);
        HideLoadingPopup();

        var currentMission = ChallengeBalance.instance.currentMission;
        Evt<string>.Dispatch("GameAnalytics.NewScreenShowed", currentMission.MissionName);

        UIGenericInOut inOut = GetComponent<UIGenericInOut>();
        
        EnemyCommandShowHideMovieStrips.ShowHideMovieStrips(false, 0.03f);
        
        MonoSingleton<PlayerManager>.instance.GoButtonClicked();

        gameObject.SetActive(false);

        Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionStarted", currentMission);
    }

    void ShowLoadingPopup()
    {
        PopupLoader.PopupDelegate<SimpleMonit> del = delegate (SimpleMonit simpleMonit)
        {            
            simpleMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("weaponLoading"), false);
        };
        PopupLoader.Instance.GetPopup(del);
    }
    
    void HideLoadingPopup()
    {        
        PopupLoader.Instance.HidePopup<SimpleMonit>();
    }

    /// <summary>
    /// Tries three filters, each looser than the last, and applies the first that leaves at least
    /// one weapon. The first drops weapons at or below the player's strongest weapon power, below
    /// the mission's recommended power, or already bought. The second drops only weak or bought
    /// ones, and the third only bought ones; if even that empties the pool, nothing is removed.
    /// Example: powers 10, 20, 30, player max 30, recommended 15, none bought: the first filter
    /// empties the pool, so the second runs and leaves 20 and 30.
    /// </summary>
    private void RemoveWeakerWeapons()
    {
        int maxWeaponPower = Mathf.Max(EquipmentManager.Instance.GetPrimaryWeaponPower(), EquipmentManager.Instance.GetSecondaryWeaponPower());
        List<int> indexesToBeRemoved = new List<int>(survivalWeapons.Count);

        for (int i = 0; i < survivalWeapons.Count; ++i)
        {
            if (survivalWeapons[i].WeaponPower <= maxWeaponPower || survivalWeapons[i].WeaponPower < ChallengeBalance.instance.currentMission.RecommendedWeaponPower || PersistentDataAccessors.ItemIsBought(survivalWeapons[i]))
            {
                indexesToBeRemoved.Add(i);
            }
        }

        if (indexesToBeRemoved.Count != survivalWeapons.Count)
        {
            // Removing from the highest index down keeps the lower stored indexes valid.
            for (int i = indexesToBeRemoved.Count - 1; i >= 0; --i)
            {
                survivalWeapons.RemoveAt(indexesToBeRemoved[i]);
                weaponChanceMultiplier.RemoveAt(indexesToBeRemoved[i]);
            }
        }
        else
        {
            indexesToBeRemoved.Clear();
            for (int i = 0; i < survivalWeapons.Count; ++i)
            {
                if (survivalWeapons[i].WeaponPower < ChallengeBalance.instance.currentMission.RecommendedWeaponPower || PersistentDataAccessors.ItemIsBought(survivalWeapons[i]))
                {
                    indexesToBeRemoved.Add(i);
                }
            }

            if (indexesToBeRemoved.Count != survivalWeapons.Count)
            {
                for (int i = indexesToBeRemoved.Count - 1; i >= 0; --i)
                {
                    survivalWeapons.RemoveAt(indexesToBeRemoved[i]);
                    weaponChanceMultiplier.RemoveAt(indexesToBeRemoved[i]);
                }
            }                            
            else
            {
                indexesToBeRemoved.Clear();
                for (int i = 0; i < survivalWeapons.Count; ++i)
                {
                    if (PersistentDataAccessors.ItemIsBought(survivalWeapons[i]))
                    {
                        indexesToBeRemoved.Add(i);
                    }
                }

                if (indexesToBeRemoved.Count != survivalWeapons.Count)
                {
                    for (int i = indexesToBeRemoved.Count - 1; i >= 0; --i)
                    {
                        survivalWeapons.RemoveAt(indexesToBeRemoved[i]);
                        weaponChanceMultiplier.RemoveAt(indexesToBeRemoved[i]);
                    }
                }
            }
        }        
    }

    /// <summary>
    /// Charges one hard currency and starts the animation but does not draw a new weapon itself.
    /// </summary>
    void ChangeWeapon()
    {        
        UserPreferences.HardCurrency--;
        lockChangeWeaponButton = true;
        animator.SetTrigger(newWeaponAnimHash);
    }

	void SetItem(WeaponItem weapon, WeaponSkin skin)
    {
		selectedWeapon = weapon;
		selectedWeaponSkin = skin;

        weaponNameLabel.text = weapon.LocalizedName;
        weaponTierLabel.text = Localization.Get("arsenalTier") + " " + weapon.tier;
        firepowerLabel.text = weapon.WeaponPower.ToString();
        accuracyLabel.text = weapon.AccuracyProcent(weapon.Accuracy) + "%";
        firerateLabel.text = weapon.RateOfFire.ToString() + " RPS";
        clipSizeLabel.text = weapon.ClipCapacity.ToString() + " RNDS";
        reloadLabel.text = weapon.Cooldown.ToString() + " SEC";
        
        // The icon texture is set invisible before the preview container is created on its game
        // object.
        weaponIcon.alpha = 0;
        
        Debug.Log("SET_ITEM " + weapon + " " + skin);

        GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(weaponIcon.gameObject, weapon, 2.5f, WeaponPreviewType.Render2D, skin, 13);
    }

    public void SetRandomItem()
    {
        // Aggregate without a seed throws InvalidOperationException when the weight list is empty.
        int weaponWeightsSum = weaponChanceMultiplier.Aggregate((a, b) => b + a);        
        int[] multipliersRanges = new int[weaponChanceMultiplier.Count];

        WeaponItem selectedWeapon;
		WeaponSkin selectedSkin = null;

        do
        {
            // Random.Range with ints excludes the maximum, so the draw covers 0 through the weight
            // sum inclusive.
            int drawn = UnityEngine.Random.Range(0, weaponWeightsSum + 1);
            int index = 0;

            multipliersRanges[0] = weaponChanceMultiplier[0];
            for (int i = 1; i < weaponChanceMultiplier.Count; ++i)
            {
                // C1 array generation - cummulative sum of multipliers
                multipliersRanges[i] = multipliersRanges[i - 1] + weaponChanceMultiplier[i];
            }

            // Walks to the first cumulative value not below the draw, stopping at the last entry.
            // Example: weights 2, 1, 3 give 2, 3, 6 with sum 6; draws 0 to 2 pick index 0, 3 picks
            // index 1, 4 to 6 pick index 2.
            while (drawn > multipliersRanges[index] && index != weaponChanceMultiplier.Count - 1)
            {
                ++index;
            }

            // Return weapon index corresponding to drawn index
            selectedWeapon = survivalWeapons[index];
        }
        while (selectedWeapon.itemKey == lastRandomedWeapon && survivalWeapons.Any(w => w.itemKey != lastRandomedWeapon));

        // The loop redraws while it repeats the last key, but only if some weapon has a different
        // key, so a pool of one key still ends.
        lastRandomedWeapon = selectedWeapon.itemKey;

        selectedSkin = DrawSkin(selectedWeapon);

		SetItem(selectedWeapon, selectedSkin);
    }

    /// <summary>
    /// Only skins that are not countryBased are eligible. With three or more, the pick is uniform
    /// over indexes 1 to Count-1, so index 0 is skipped; with 4 skins it picks 1, 2 or 3. Two skins
    /// give index 1, one gives index 0, and none, or a gear item that is not a WeaponItem, gives
    /// null.
    /// </summary>
    private WeaponSkin DrawSkin(GearItem gearItem)
    {
		WeaponSkin skin = null;
		List<WeaponSkin> availableSkinsPool = new List<WeaponSkin>();

		if (!(gearItem is WeaponItem)) {return null;}
		WeaponItem gear = gearItem as WeaponItem;

		foreach (var skinInst in gear.availableSkins)
        {
            if (!skinInst.countryBased)
            {
                availableSkinsPool.Add(skinInst);
            }
        }

		if (availableSkinsPool.Count > 2) 
        {
            int drawnSkin = UnityEngine.Random.Range(1, availableSkinsPool.Count);
			skin = availableSkinsPool[drawnSkin];
        }
        else if (availableSkinsPool.Count > 1)
        {
			skin = availableSkinsPool[1];
        }
		else if (availableSkinsPool.Count > 0)
        {
			skin = availableSkinsPool[0];
        }

		return skin;
	}

    /// <summary>
    /// The only place the change-button lock is cleared after Awake; nothing in this class calls
    /// it.
    /// </summary>
    public void UnlockChangeWeaponButton()
    {
        lockChangeWeaponButton = false;
    }
}
