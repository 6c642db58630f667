/*
 * Drives one stat stripe in the weapon arsenal screen. It finds its child UI widgets once, maps
 * the inspector typeNumber to a stat key, and shows one of two views: current and max values for a
 * weapon that isn't equipped, or an upgrade view for one that is. WeaponWasShown is the entry
 * point. For equipped weapons it calls CheckEquippedWeapon, which caches the upgrade level, next
 * cost, power difference and affordability; StripeWasClicked then recolours the stripe and its
 * step markers from those cached values. While an upgrade delivery is pending for this item and
 * stat, a coroutine blinks the next step, and the button callbacks buy upgrades or instant
 * delivery through purchase and confirmation popups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ArsenalWeaponParameters : MonoBehaviour {
    
    #region Instance variables
    /// <summary>
    /// Set by CheckEquippedWeapon: true when the clamped upgrade level is the last index of the
    /// stat's upgrade array.
    /// </summary>
    public bool IsMaxUpgraded { get { return _isMaxUpgraded; } }

    [SerializeField]
    private Transform child;

    [SerializeField]
    private Image _StripeBg;

    [SerializeField]
    private Image _SmallStripe;

    [SerializeField]
    private Image _MainIcon;

    [SerializeField]
    private GameObject _NotEquippedElementsParent;

    [SerializeField]
    private Text _ParametersToShow;

    [SerializeField]
    private Text _ParameterName;

    [SerializeField]
    private GameObject _equippedElementsParent;

    [SerializeField]
    private GameObject _UpgradeStepsParent;

    [SerializeField]
    private Text _UpgradeCostText;

    [SerializeField]
    private GameObject _upgradeCostIcon;

    [SerializeField]
    private Text _ParameterUpgradeValueText;

    [SerializeField]
    private Text _ParameterUpgradeNameText;

    /// <summary>
    /// Init maps 0 to accuracy, 1 to fireRate, 2 to clipCapacity and 3 to cooldown; any other value
    /// logs an error and leaves thisType as it was.
    /// </summary>
    [Tooltip("It is upgrade type. Value, must by: <0,3)")]
    public int typeNumber;
    /// <summary>
    /// Stat key passed to the weapon getters and to PersistentDataAccessors; WeaponWasShown swaps
    /// it between fireRate and zoom depending on whether the weapon is a sniper rifle.
    /// </summary>
    public string thisType;

    private bool _isMaxUpgraded;
    /// <summary>
    /// Index of the current upgrade step, clamped by CheckEquippedWeapon; SetUpgradeStep also uses
    /// it as the number of filled step markers.
    /// </summary>
    private int upgradeLevel;
    /// <summary>
    /// Cached affordability of the next upgrade; forced to false when the stat is at its last step.
    /// </summary>
    private bool hasMoneyForUpgrade;

    /// <summary>
    /// Price of the next upgrade, or 0 at max level.
    /// </summary>
    private int _currentUpgradeCost;
    private int _totalPowerDiff;
    private bool inited;

    /// <summary>
    /// Whether this stripe is the selected one; picks the highlight palette in SetUpgradeStep and
    /// in every blink cycle.
    /// </summary>
    private bool isThisStripeAlreadyPressed;
    private GearItem _thisItem;

    private Image blinkingStep;
    /// <summary>
    /// Handle of the running blink coroutine, kept so it can be stopped before a new one starts.
    /// </summary>
    private IEnumerator StepBlinkingCoroutine;

    /// <summary>
    /// Last current and max values shown in the not-equipped view.
    /// </summary>
    private float min;
    private float max;

    #endregion Instance variables

    #region Unity lifecycle

    private void Awake() {
        Init();
    }

    #endregion Unity lifecycle

    #region Init

    /// <summary>
    /// Looks up every widget by fixed child names under the first child, overwriting the serialized
    /// references, so the hierarchy must contain each named child or the lookups throw.
    /// </summary>
    public void Init() {
        if (inited) {
            return;
        }

        child = transform.GetChild(0);

        _StripeBg = gameObject.GetComponent<Image>();
        _SmallStripe = child.FindChild("small_stripe").GetComponent<Image>();
        _MainIcon = child.FindChild("main_icon").GetComponent<Image>();
        _NotEquippedElementsParent = child.FindChild("Show_state").gameObject;

        _ParametersToShow = _NotEquippedElementsParent.transform.FindChild("parameters_Text").GetComponent<Text>();
        _ParameterName = _NotEquippedElementsParent.transform.FindChild("ParameterStripeName_Text").GetComponent<Text>();

        _equippedElementsParent = child.FindChild("Upgrade_state").gameObject;
        _UpgradeStepsParent = _equippedElementsParent.transform.FindChild("Upgrade_stripes").gameObject;
        _UpgradeCostText = _equippedElementsParent.transform.FindChild("UpgradeCost_Text").GetComponent<Text>();
        _upgradeCostIcon = _UpgradeCostText.gameObject.transform.FindChild("money_icon").gameObject;
        _ParameterUpgradeValueText = _equippedElementsParent.transform.FindChild("UpgradeValues_Text").GetComponent<Text>();
        _ParameterUpgradeNameText = _equippedElementsParent.transform.FindChild("ParameterStripeName_Text").GetComponent<Text>();

        switch (typeNumber) {
        case 0:
            thisType = "accuracy";
            break;
        case 1:
            thisType = "fireRate";
            break;
        case 2:
            thisType = "clipCapacity";
            break;
        case 3:
            thisType = "cooldown";
            break;
        default:
            Debug.LogError("wrong typeNumber value, must by: <0,3)");
            break;
        }
    }

    #endregion Init

    #region Upgrade logic

    public int GetCurrentUpgradeCost() {
        return _currentUpgradeCost;
    }

    public int GetCurrentUpgradeTotalPowerDiff() {
        return _totalPowerDiff;
    }

    public bool HaveEnoughtMoney() {
        return hasMoneyForUpgrade;
    }

    /// <summary>
    /// Stops any running blink first because SetUpgradeStep may start a new one; the selected
    /// stripe gets green and blue, the others blue and dark blue.
    /// </summary>
    public void StripeWasClicked(bool isThisStripe) {
        if (StepBlinkingCoroutine != null) {
            StopCoroutine(StepBlinkingCoroutine);
        }
        isThisStripeAlreadyPressed = isThisStripe;
        if (isThisStripe) {
            _SmallStripe.color = ArsenalUI.instance.green;
            _StripeBg.color = ArsenalUI.instance.blue;
            SetUpgradeStep(upgradeLevel, hasMoneyForUpgrade, true);
        }
        else {
            _SmallStripe.color = ArsenalUI.instance.blue;
            _StripeBg.color = ArsenalUI.instance.blueDark;
            SetUpgradeStep(upgradeLevel, hasMoneyForUpgrade, false);
        }
    }

    /// <summary>
    /// Steps below howMuch are filled (white when selected, light grey otherwise) and later ones
    /// dark grey; the step at index howMuch is highlighted when affordable or awaiting delivery.
    /// With 5 steps and howMuch 2, steps 0 and 1 are filled, step 2 is green or orange, and steps 3
    /// and 4 are dark grey; if howMuch is not below the child count, no step is highlighted.
    /// </summary>
    private void SetUpgradeStep(int howMuch, bool hasMoney, bool isThisStripe) {
        for (int i = 0; i < _UpgradeStepsParent.transform.childCount; i++) {
            _UpgradeStepsParent.transform.GetChild(i).GetComponent<Image>().color = i < howMuch ? isThisStripe ? Color.white : ArsenalUI.instance.greyLight : ArsenalUI.instance.greyDark;
            if (i == howMuch) {
                if (hasMoney || PersistentDataAccessors.IsWaitingForUpgradeDelivery(_thisItem, thisType)) {
                    _UpgradeStepsParent.transform.GetChild(i).GetComponent<Image>().color = isThisStripe ? ArsenalUI.instance.green : ArsenalUI.instance.orange;
                    if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(_thisItem, thisType)) {
                        blinkingStep = _UpgradeStepsParent.transform.GetChild(i).GetComponent<Image>();
                        if (StepBlinkingCoroutine != null) {
                            StopCoroutine(StepBlinkingCoroutine);
                        }
                        StepBlinkingCoroutine = SetUpgradeStepBlinking();
                        StartCoroutine(StepBlinkingCoroutine);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the step every half second while the delivery is pending, reading the selection flag
    /// on each cycle so the colour follows clicks. When the delivery ends, the step gets the filled
    /// colour because it now counts as upgraded.
    /// </summary>
    private IEnumerator SetUpgradeStepBlinking() {
        while (PersistentDataAccessors.IsWaitingForUpgradeDelivery(_thisItem, thisType)) {
            blinkingStep.color = isThisStripeAlreadyPressed ? ArsenalUI.instance.green : ArsenalUI.instance.orange;
            yield return new WaitForSeconds(.5f);
            blinkingStep.color = ArsenalUI.instance.greyDark;
            yield return new WaitForSeconds(.5f);
        }
        blinkingStep.color = isThisStripeAlreadyPressed ? Color.white : ArsenalUI.instance.greyLight;
        blinkingStep = null;
    }

    #endregion Upgrade logic

    #region Show logic

    /// <summary>
    /// Hard cast: any GearItem that isn't a WeaponItem throws here. The item is stored for later
    /// delivery checks.
    /// </summary>
    public void WeaponWasShown(GearItem item, ArsenalMainStates state, bool isThisStripe = false) {
        isThisStripeAlreadyPressed = isThisStripe;
        WeaponItem weapon = (WeaponItem)item;

        _thisItem = item;
        // Sniper rifles show zoom in place of fire rate, with the icon and localization keys
        // swapped to match; the else branch swaps back, so one stripe can serve weapon after
        // weapon.
        if (weapon.category == GearItem.GearItemCategory.SNIPER_RIFLE) {
            if (thisType == "fireRate") {
                thisType = "zoom";
                _MainIcon.sprite = ArsenalUI.instance.ZoomSprite;
                _ParameterName.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("statZoom");
                _ParameterUpgradeNameText.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("statZoom");
            }
        } else {
            if (thisType == "zoom") {
                thisType = "fireRate";
                _MainIcon.sprite = ArsenalUI.instance.FireRateSprite;
                _ParameterName.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("statfirerate");
                _ParameterUpgradeNameText.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("statfirerate");
            }
        }
        // An item equipped in either the weapon slot or the pistol slot gets the upgrade view;
        // anything else shows current and max values.
        if (!(PersistentDataAccessors.ItemIsEquippedInSlot("weapon", item.itemKey) ||
            PersistentDataAccessors.ItemIsEquippedInSlot("pistol", item.itemKey))) {

            _NotEquippedElementsParent.SetActive(true);
            _equippedElementsParent.SetActive(false);
            
            min = weapon.GetParameter(thisType, WeaponParametersGetterTypes.current);
            max = weapon.GetParameter(thisType, WeaponParametersGetterTypes.max);
            // The "#.#" format rounds to one decimal: 12.35 prints as "12.4", 0.5 as ".5", and 0
            // as an empty string.
            _ParametersToShow.text = "<size=40><color=white>" + min.ToString("#.#") + "</color></size>" + " / " + max.ToString("#.#");
            _SmallStripe.color = ArsenalUI.instance.blue;
            _StripeBg.color = ArsenalUI.instance.blueDark;
        } else {
            _NotEquippedElementsParent.SetActive(false);
            _equippedElementsParent.SetActive(true);
            CheckEquippedWeapon(item);
            if (isThisStripeAlreadyPressed) {
                _SmallStripe.color = ArsenalUI.instance.green;
                _StripeBg.color = ArsenalUI.instance.blue;
            }
        }
    }

    /// <summary>
    /// Does nothing when the weapon has no upgrades for this stat, so the cached cost, level and
    /// colours stay as they were.
    /// </summary>
    private void CheckEquippedWeapon(GearItem item) {
        WeaponItem equippedWeapon = item as WeaponItem;
        GearItemUpgrade[] equippedWeaponUpgrades = equippedWeapon.GetSpecificUpgrade(thisType);
        if (equippedWeaponUpgrades != null) {
            int maxUpgrades = equippedWeaponUpgrades.Length;
            upgradeLevel = PersistentDataAccessors.IsItemUpgraded(item, thisType);
            // The saved level is clamped into the array: with 4 upgrades a saved level of 7
            // becomes 3, the last index, which marks the stat as max upgraded.
            upgradeLevel = Mathf.Clamp(upgradeLevel, 0, maxUpgrades - 1);

            GearItemUpgrade currentUpgrade = equippedWeaponUpgrades[upgradeLevel];
            GearItemUpgrade nextUpgrade = null;
            if (upgradeLevel < maxUpgrades - 1) {
                nextUpgrade = equippedWeaponUpgrades[upgradeLevel + 1];
                _isMaxUpgraded = false;
            } else {
                _isMaxUpgraded = true;
            }

            if (nextUpgrade != null) {
                // The difference is computed in displayed units: accuracy goes through
                // AccuracyProcent, zoom through FovToZoomRounded, and the other stats use the raw
                // theValue difference.
                float parameterDiff = 0f;
                if (thisType == "accuracy") {
                    parameterDiff = equippedWeapon.AccuracyProcent(nextUpgrade.theValue) - equippedWeapon.AccuracyProcent(currentUpgrade.theValue);
                }
                else if (thisType == "zoom") {
                    parameterDiff = WeaponItem.FovToZoomRounded(nextUpgrade.theValue) - WeaponItem.FovToZoomRounded(currentUpgrade.theValue);
                }
                else {
                    parameterDiff = nextUpgrade.theValue - currentUpgrade.theValue;
                }

                string s = parameterDiff.ToString("#.#");
                // Only positive differences get a "+" because negative ones already carry their
                // sign; a zero difference formats as an empty string.
                string parameterDiffString = (parameterDiff > 0) ? "+" + s : s;

                _ParameterUpgradeValueText.text = equippedWeapon.GetParameter(thisType, WeaponParametersGetterTypes.current).ToString("#.#") +
                    " " + GameConsts.GetUpgradeUnit(thisType) + " <color=orange>" + parameterDiffString + "</color>";
                _totalPowerDiff = nextUpgrade.powerIncrease - currentUpgrade.powerIncrease;
                _currentUpgradeCost = nextUpgrade.Price;
                _UpgradeCostText.text = _currentUpgradeCost.ToString();
                _upgradeCostIcon.SetActive(true);
                hasMoneyForUpgrade = UserPreferences.HasMoneyForUpgrade(nextUpgrade);
            } else {
                hasMoneyForUpgrade = false;
                _totalPowerDiff = 0;
                _currentUpgradeCost = 0;
                _ParameterUpgradeValueText.text = equippedWeapon.GetParameter(thisType, WeaponParametersGetterTypes.current).ToString("#.#") +
                    " " + GameConsts.GetUpgradeUnit(thisType);
                _UpgradeCostText.text = "MAX";
                _upgradeCostIcon.SetActive(false);
            }
            // Redraws colours and step markers with the level and affordability just computed.
            StripeWasClicked(isThisStripeAlreadyPressed);
        }
    }

    #endregion Show logic

    #region Button pressed callbacks


	/// <summary>
	/// The first upgrade is free for items with freeFirstUpgrade; otherwise the panel supplies the
	/// instant delivery price. With enough hard currency, the purchase goes through only if the
	/// delivery is still pending and the charge succeeds. Otherwise a purchase popup opens,
	/// followed by a confirmation popup that checks both again.
	/// </summary>
	public void DeliveryButtonPressed(GearItem item, UpgradeDeliveryElement deliveryPanel){
		// Local count of upgrades already applied, which shadows the field; 0 means none yet.
		var upgradeLevel = PersistentDataAccessors.IsItemUpgraded(item, thisType);

		int cost = upgradeLevel == 0 && item.freeFirstUpgrade ? 0 : deliveryPanel.GetInstantDeliveryPrice();
		if(UserPreferences.HardCurrency >= cost) {
			if(PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, thisType) && UserPreferences.PurchaseInstantUpgradeDelivery(cost)) {
                    PersistentDataAccessors.BuyInstantUpgradeDelivery(item, thisType);
                    ArsenalUI.instance.InstantDelivery();
			}
		} else {
			PopupLoader.Instance.GetPopup<PurchasePopup> (purchasePopup => {
                purchasePopup.Show(
                    cost,
                    false,
                    "SKIP_UPGRADE_DELAY",
                    () => {
                        PopupLoader.Instance.GetPopup<ConfirmationPopup>(popup => {
                            popup.Show(
                                cost,
                                false,
                                Localization.Get("confirmationDscInstantDelivery"),
                                string.Empty,
                                () => {
                                    if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, thisType) && UserPreferences.PurchaseInstantUpgradeDelivery(cost)) {
                                        PersistentDataAccessors.BuyInstantUpgradeDelivery(item, thisType);
                                    }
                                }
                            );

                            // The confirmation closes by itself once the remaining delivery time
                            // has passed.
                            popup.CloseAutomaticallyAfterDelay(PersistentDataAccessors.TimeUntilUpgradeDelivery(item, thisType));
                        });
                    }
                );
			});
		}
	}

	/// <summary>
	/// The next upgrade is allUpgrades[upgradeLevel + 1], so this expects the stat to have a step
	/// beyond the current one. The delivery time comes from DailyChallengeController for that next
	/// level number.
	/// </summary>
	public void UpgradeWeaponButtonPressed(GearItem item){
		GearItemUpgrade [] allUpgrades = ((WeaponItem)item).GetSpecificUpgrade(thisType);
		var maxUpgrades = allUpgrades.Length;
		var upgradeLevel = PersistentDataAccessors.IsItemUpgraded(item, thisType);
		upgradeLevel = Mathf.Clamp(upgradeLevel, 0, maxUpgrades - 1);
		int deliveryTimeSeconds = DailyChallengeController.GetUpgradeDeliveryTimeFor (item, upgradeLevel + 1);


		// A positive delivery time charges the price and starts a timed delivery; a zero time
		// upgrades at once and dispatches somethingHasBeenUpgraded on success.
		EvtDelegate onSuccess = new EvtDelegate (()=>{
			if (deliveryTimeSeconds > 0 ) {
				if (UserPreferences.PurchaseUpgradeDelivery (allUpgrades [upgradeLevel + 1].Price)) {
                        PersistentDataAccessors.StartUpgradeDelivery (item, thisType, allUpgrades [upgradeLevel + 1], upgradeLevel + 1);
						ArsenalUI.instance.ShowDeliveryElement ();
				}
			} 
			else {
					bool upgradeSuccessful = PersistentDataAccessors.UpgradeItem (item, thisType, allUpgrades [upgradeLevel + 1]);
				if (upgradeSuccessful)
					Evt.Dispatch ("somethingHasBeenUpgraded");
			}
    
		});

		// When the player can afford the upgrade it runs at once; otherwise the purchase popup
		// leads to a confirmation whose accept runs onSuccess and redisplays the item.
		if (UserPreferences.HasMoneyForUpgrade(allUpgrades[upgradeLevel + 1])){
			onSuccess();
		}
		else {
			PopupLoader.Instance.GetPopup<PurchasePopup>(purchasePopup => {
                purchasePopup.Show(
                    allUpgrades[upgradeLevel + 1],
                    "GEAR_UPGRADE",
                    () => {
                        PopupLoader.Instance.GetPopup<ConfirmationPopup>(popup => {
                            popup.Show(
                                item,
                                allUpgrades[upgradeLevel + 1],
                                upgradeLevel + 1,
                                () => {
                                    onSuccess();

                                    ArsenalUI.instance.Show(item);
                                },
                                null);
                        });
                    });
			});
		}
		// Redraws using the level and affordability cached by the last CheckEquippedWeapon call.
		StripeWasClicked(isThisStripeAlreadyPressed);
	}
		
	#endregion Button pressed callbacks
}
