/*
 * Drives the arsenal screen for one selected weapon. Show reads the item's bought and equipped
 * state from persistent data, toggles the price, sale, crate, delivery, status and play widgets,
 * and sets the two state fields that MainButtonPressed later switches on to buy, equip or upgrade.
 * Per-parameter stripe objects supply upgrade costs and power differences, and the selected stripe
 * index decides which one the main button, delivery element and power bar follow. A promo purchase
 * writes the discounted price into the item and restores the list price through
 * SetOriginalItemPrice on cancel, disable or destroy. The UserUpgradeItem event re-runs Show, so
 * the view refreshes after an upgrade.
 */
using UnityEngine;
using UnityEngine.UI;
using Galnovia;

public class ArsenalUI : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance logs an error and disables itself.
    /// </summary>
    public static ArsenalUI instance;

    [SerializeField]
    private ArsenalWeaponParameters[] _StripesWithParameters;
    /// <summary>
    /// Index into _StripesWithParameters used by the main button, the delivery check and the MAX
    /// check; Show moves it to the cheapest nonzero upgrade when one exists.
    /// </summary>
    int _currentSelectedUpgradeStripe;

    [SerializeField]
    Text WeaponTierText;
    [SerializeField]
    Text WeaponNameText;

    [SerializeField]
    GameObject WeaponStatusParent;
    [SerializeField]
    Text WeaponStatusText;

    [SerializeField]
    Button MainButton;

    [SerializeField]
    GameObject ShowPriceElement;
    [SerializeField]
    Text MainButtonPriceText;
    [SerializeField]
    GameObject MainSoftMoneyIcon;
    [SerializeField]
    GameObject MainHardMoneyIcon;

    [SerializeField]
    GameObject SaleElement;
    [SerializeField]
    Text SaleElementCurrentPriceText;
    [SerializeField]
    Text SaleElementOldPriceText;
    [SerializeField]
    Text SaleElementSaleValueText;
    [SerializeField]
    GameObject SaleSoftMoneyIcon;
    [SerializeField]
    GameObject SaleHardMoneyIcon;

    [SerializeField]
    GameObject WinFromCrateElement;
    [SerializeField]
    GameObject DeliveryElement;
    [SerializeField]
    Text DeliveryStateTimeText;
    [SerializeField]
    Text DeliveryStateSkipCostText;

    [SerializeField]
    GameObject PlayButton;

    [SerializeField]
    GameObject MainTotalPowerElement;
    [SerializeField]
    Text MainTotalPowerText;

    [SerializeField]
    GameObject UpgradeTotalPowerElement;
    [SerializeField]
    Text UpgradeTotalPowerText;
    /// <summary>
    /// Index 0 only supplies the full bar width; indices 1 to 3 are resized by UpdateTotalPower as
    /// the recommended, goal and current markers.
    /// </summary>
    [SerializeField]
    RectTransform[] UpgradeTotalPowerStripes;

    [SerializeField]
    GameObject CategoryButtonsParent;
    /// <summary>
    /// Filled on first Init from the children of CategoryButtonsParent; categoryColorBlock keeps
    /// the first button's original colors for resetting all buttons.
    /// </summary>
    Button[] categoryButtons;
    ColorBlock categoryColorBlock;

    [SerializeField]
    GameObject MainArsenalPanelParent;
    [SerializeField]
    GameObject SkinsPanelParent;
    [SerializeField]
    GameObject SkinsButton;

    public Sprite FireRateSprite;
    public Sprite ZoomSprite;

    public Color mainBlueButtons;
    public Color blue;
    public Color blueDark;
    public Color greyForPressedButton;
    public Color greyLight;
    public Color greyDark;
    public Color orange;
    public Color green;
    public Color yellow;

    public AudioClip Menu01ButtonSound;

    /// <summary>
    /// Fine-grained state that MainButtonPressed switches on; Show, UpdateParameterStripe and
    /// ShowDeliveryElement set it.
    /// </summary>
    public ArsenalExtendedStates _currentArsenalState;
    /// <summary>
    /// Coarse ownership state; only equipped enables stripe selection and the upgrade power bar.
    /// </summary>
    public ArsenalMainStates _currentMainArsenalState;

    public WeaponItem CurrentWeapon
    {
        get { return currentWeapon; }
    }

    private WeaponItem currentWeapon;
    public GearItem item;
    /// <summary>
    /// Amount the buy flow compares against the player's currency: the promo or the list price, set
    /// only in Show's not-bought branches.
    /// </summary>
    int currentWeaponPrice;

    public SlotSelection slotSelectionPopup;

    private const string STORY_SHOWN_KEY = "weaponUpgradeStoryShownKey";
    private const string STORY_TITLE_KEY = "weaponUpgradeTitleNarration";
    private const string STORY_DESCRIPTION_KEY = "weaponUpgradeDescriptionNarration";

    /// <summary>
    /// Backed by an unencrypted persistent bool, so the story popup appears once across sessions.
    /// </summary>
    private bool storyShown
    {
        get { return PersistentData.GetBool(STORY_SHOWN_KEY, false, PersistentData.StartTrackMode.notEncrypted); }
        set { PersistentData.SetBool(STORY_SHOWN_KEY, value); }
    }

    private void OnEnable()
    {
        // The flag is set inside the callback, only once the popup is actually handed over, and
        // not when the request is made.
        if (!storyShown)
        {
            PopupLoader.PopupDelegate<StoryPopup> showStoryPopup = (popup) =>
            {
                storyShown = true;
                popup.Show(STORY_TITLE_KEY, STORY_DESCRIPTION_KEY);
            };

            PopupLoader.Instance.GetPopup<StoryPopup>(showStoryPopup);
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            DDebug.LogError("There is a second instance of ArsenalUI component", LogTags.defaultTag);
            enabled = false;
        }
    }

    void Start()
    {
        Init();
    }
    private bool inited = false;

    /// <summary>
    /// The inited guard lets both Start and an early SetWhichButtonWasPressed call run setup
    /// exactly once. At least one category button must exist, because index 0's colors are copied.
    /// </summary>
    void Init()
    {
        if (!inited)
        {
            inited = true;
            categoryButtons = CategoryButtonsParent.GetComponentsInChildren<Button>();
            categoryColorBlock = categoryButtons[0].colors;

            for (int i = 0; i < _StripesWithParameters.Length; i++)
            {
                _StripesWithParameters[i].Init();
            }

            UUI.instance.GetArsenalWeaponController();

            // Unregistered in OnDestroy; the handler refreshes only when the upgraded item is the
            // one on screen.
            EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Register("UserUpgradeItem", OnWeaponUpgraded);
        }
    }

    /// <summary>
    /// Resets every category button to the stored original colors, then gives only the button at
    /// index number the pressed grey for its normal and highlighted states. number must be a valid
    /// index.
    /// </summary>
    public void SetWhichButtonWasPressed(int number)
    {
        if (!inited)
        {
            Init();
        }

        ColorBlock colors = categoryColorBlock;

        for (int i = 0; i < categoryButtons.Length; i++)
        {
            categoryButtons[i].colors = colors;
        }

        colors.normalColor = greyForPressedButton;
        colors.highlightedColor = greyForPressedButton;

        categoryButtons[number].colors = colors;
    }

    /// <summary>
    /// Holds the list price while a promo price sits in item.Price; -1 means there is nothing to
    /// restore.
    /// </summary>
    public int originalItemPrice = -1;

    /// <summary>
    /// Restoring here and in OnDestroy stops a promo price from staying on the item if the screen
    /// closes while a confirmation is open.
    /// </summary>
    public void OnDisable()
    {
        SetOriginalItemPrice();
    }

    public void OnDestroy()
    {
        EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Unregister("UserUpgradeItem", OnWeaponUpgraded);
        SetOriginalItemPrice();
    }

    /// <summary>
    /// Rebuilds the whole view on each call. Every widget is first set to a default not-owned
    /// layout, then one of three branches adjusts it. item must be a WeaponItem, since the cast
    /// result is dereferenced at once.
    /// </summary>
    public void Show(GearItem item)
    {
        // Passing false shows the arsenal panel and hides skins, which also re-runs
        // UpdateParametersStripes with the previous selection.
        UpdateSkinAndArsenalPanel(false);
        this.item = item;

        var weapon = item as WeaponItem;
        currentWeapon = weapon;

        WeaponNameText.text = weapon.LocalizedName;
        SkinsButton.gameObject.SetActive(weapon.availableSkins.Length > 1);
        MainButton.interactable = true;
        MainButton.targetGraphic.color = green;

        MainButton.gameObject.SetActive(true);
        DeliveryElement.SetActive(false);
        ShowPriceElement.SetActive(true);
        MainSoftMoneyIcon.SetActive(true);
        MainHardMoneyIcon.SetActive(false);
        MainTotalPowerElement.SetActive(true);
        UpgradeTotalPowerElement.SetActive(false);
        WinFromCrateElement.SetActive(false);
        SaleElement.SetActive(false);
        PlayButton.SetActive(false);

        WeaponTierText.text = Localization.Get("arsenalTier") + " " + weapon.tier;

        for (int i = 0; i < _StripesWithParameters.Length; i++)
        {
            // Stripes receive _currentMainArsenalState as it stood before this call; it is
            // recomputed only further down.
            _StripesWithParameters[i].WeaponWasShown(weapon, _currentMainArsenalState, false);
        }

        // Picks the stripe with the lowest nonzero upgrade cost, skipping stripes that cost 0; if
        // none qualify, the previous selection stays. For example, costs 300, 0 and 150 select
        // index 2.
        int NumberThatIsSmaller = 1000000;

        for (int i = 0; i < _StripesWithParameters.Length; i++)
        {
            if (NumberThatIsSmaller > _StripesWithParameters[i].GetCurrentUpgradeCost() && _StripesWithParameters[i].GetCurrentUpgradeCost() != 0)
            {
                NumberThatIsSmaller = _StripesWithParameters[i].GetCurrentUpgradeCost();
                _currentSelectedUpgradeStripe = i;
            }
        }

        // The second pass marks only the chosen stripe as selected.
        for (int i = 0; i < _StripesWithParameters.Length; i++)
        {
            if (_currentSelectedUpgradeStripe == i)
            {
                _StripesWithParameters[i].WeaponWasShown(weapon, _currentMainArsenalState, true);
            }
        }

        // Three layouts follow: not bought (crate, promo or normal buy), bought but in neither the
        // weapon nor the pistol slot, and equipped.
        if (!PersistentDataAccessors.ItemIsBought(item))//not bought
        {
            _currentMainArsenalState = ArsenalMainStates.dont_have;
            if (weapon.crateOnly)
            {
                _currentArsenalState = ArsenalExtendedStates.crate;

                MainSoftMoneyIcon.SetActive(false);
                WinFromCrateElement.SetActive(true);
                MainButtonPriceText.text = "WIN THE GUN";
                MainButtonPriceText.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("crateExclusive");

                MainButton.targetGraphic.color = yellow;
            }
            else if (WeaponArsenalPromoManager.IsPromoFor(item))
            {
                // The promo price is the list price times the promo percent, truncated to int:
                // Price 1000 at 75 gives 750.
                var price = (int)(item.Price * WeaponArsenalPromoManager.GetPromoPricePercent() / 100f);
                SaleHardMoneyIcon.SetActive(!item.CurrencyTypeIsSoft);
                SaleSoftMoneyIcon.SetActive(item.CurrencyTypeIsSoft);

                _currentArsenalState = ArsenalExtendedStates.promo;
                ShowPriceElement.SetActive(false);
                SaleElement.SetActive(true);
                SaleElementOldPriceText.text = weapon.Price.ToString();
                SaleElementCurrentPriceText.text = price.ToString();
                SaleElementSaleValueText.text = "-" + WeaponArsenalPromoManager.GetPromoPercentOff() + "%";
                this.currentWeaponPrice = price;
            }
            else
            {
                _currentArsenalState = ArsenalExtendedStates.buy;
                MainHardMoneyIcon.SetActive(!item.CurrencyTypeIsSoft);
                MainSoftMoneyIcon.SetActive(item.CurrencyTypeIsSoft);
                MainButtonPriceText.text = weapon.Price.ToString();
                currentWeaponPrice = weapon.Price;
            }

            WeaponStatusParent.SetActive(false);
        }
        else if (!PersistentDataAccessors.ItemIsEquippedInSlot("weapon", item.itemKey) && 
            !PersistentDataAccessors.ItemIsEquippedInSlot("pistol", item.itemKey))
        {
            // The main button becomes Equip through the localize key, while ShowPriceElement stays
            // on from the defaults.
            _currentArsenalState = ArsenalExtendedStates.bought;
            _currentMainArsenalState = ArsenalMainStates.bought;

            MainSoftMoneyIcon.SetActive(false);
            WeaponStatusParent.SetActive(true);

            WeaponStatusText.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("owned");
            MainButtonPriceText.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("actionequip");
        }
        else //equipped
        {
            WeaponStatusParent.SetActive(true);
            MainTotalPowerElement.SetActive(false);
            UpgradeTotalPowerElement.SetActive(true);
            WeaponStatusText.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("arsenalequipped");
            _currentMainArsenalState = ArsenalMainStates.equipped;

            // A pending delivery for the selected stripe's upgrade type swaps the main button for
            // the delivery element. Otherwise the play button appears once weapon power meets the
            // recommended power.
            if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, _StripesWithParameters[_currentSelectedUpgradeStripe].thisType))
            {
                ShowDeliveryElement();
            }
            else
            {
                if (GetRecomendedWeaponPower() <= weapon.WeaponPower)
                {
                    _currentArsenalState = ArsenalExtendedStates.play;
                    ShowPlayButton();
                }
                else
                {
                    _currentArsenalState = ArsenalExtendedStates.equipped;
                }

                CheckIfUpgradeIsMax(_currentSelectedUpgradeStripe);
            }
        }

        // Uses stripe 0's power diff for the bar; the returned flag is not needed here because the
        // play state was decided above.
        UpdateTotalPower(_StripesWithParameters[0].GetCurrentUpgradeTotalPowerDiff());
    }

    /// <summary>
    /// Before the tutorial ends, the target comes from the third mission of the first mission set.
    /// After that it comes from the viewed challenge mission, then the last played one. With
    /// neither, it logs and returns 0, which any non-negative weapon power meets.
    /// </summary>
    private float GetRecomendedWeaponPower()
    {
        if (!TutorialManager.TutorialPassed())
        {
            return UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets[0].missions[2].RecommendedWeaponPower;
        }

        if (ChallengeMissionSlot.instance != null)
        {
            return ChallengeMissionSlot.instance.LastViewedMission.RecommendedWeaponPower;
        }
        else if (ChallengeMissionSlot.LastMissionPlayed != null)
        {
            return ChallengeMissionSlot.LastMissionPlayed.RecommendedWeaponPower;
        }
        Debug.LogError("Check ChallengeMissionSlot");
        return 0;
    }
    /// <summary>
    /// Forwards to UpdateParameterStripe, which does nothing unless the weapon is equipped.
    /// </summary>
    public void UpdateParametersStripes(int upgradeType)
    {
        for (int i = 0; i < _StripesWithParameters.Length; i++)
        {
        }
        UpdateParameterStripe(upgradeType);
    }
    /// <summary>
    /// The click sound plays only in the equipped state, the same condition UpdateParameterStripe
    /// checks.
    /// </summary>
    public void ParameterStripeButtonPressed(int upgradeType)
    {
        if (_currentMainArsenalState == ArsenalMainStates.equipped)
        {
            NGUITools.PlaySound(Menu01ButtonSound);
            UpdateParameterStripe(upgradeType);
        }
    }

    /// <summary>
    /// Selects and highlights a stripe, then refreshes the button text, the power bar and the
    /// delivery or play state. upgradeType must be a valid index into _StripesWithParameters.
    /// </summary>
    void UpdateParameterStripe(int upgradeType)
    {
        if (_currentMainArsenalState == ArsenalMainStates.equipped)
        {
            _currentSelectedUpgradeStripe = upgradeType;
            for (int i = 0; i < _StripesWithParameters.Length; i++)
            {
                _StripesWithParameters[i].StripeWasClicked(upgradeType == i);
            }

            CheckIfUpgradeIsMax(upgradeType);

            int _totalPowerDiff = _StripesWithParameters[upgradeType].GetCurrentUpgradeTotalPowerDiff();
            bool recPowerIsReached = UpdateTotalPower(_totalPowerDiff);

            if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, _StripesWithParameters[_currentSelectedUpgradeStripe].thisType))
            {
                ShowDeliveryElement();
            }
            else
            {
                if (recPowerIsReached)
                {
                    _currentArsenalState = ArsenalExtendedStates.play;
                    ShowPlayButton();
                }
                else
                {
                    _currentArsenalState = ArsenalExtendedStates.equipped;
                }
                CheckIfUpgradeIsMax(_currentSelectedUpgradeStripe);
                // Restores the main button in case an earlier selection had swapped it for the
                // delivery element.
                MainButton.gameObject.SetActive(true);
                DeliveryElement.SetActive(false);
            }
        }
    }

    /// <summary>
    /// At max level the button shows MAX and is disabled; otherwise it shows the stripe's next
    /// upgrade cost with the soft currency icon.
    /// </summary>
    void CheckIfUpgradeIsMax(int whatStripe)
    {
        if (_StripesWithParameters[whatStripe].IsMaxUpgraded == true)
        {
            MainButtonPriceText.text = "MAX";
            MainSoftMoneyIcon.SetActive(false);
            MainButton.interactable = false;
        }
        else
        {
            MainSoftMoneyIcon.SetActive(true);
            MainButton.interactable = true;
            MainButtonPriceText.text = _StripesWithParameters[whatStripe].GetCurrentUpgradeCost().ToString();
        }
    }

    void ShowPlayButton()
    {
        PlayButton.SetActive(true);
    }


    /// <summary>
    /// Routes the single main button by _currentArsenalState. Buy and promo both purchase, crate
    /// forwards to the crate map button, and bought equips. Equipped and play both upgrade the
    /// selected stripe, delivery only logs, and delivered does nothing.
    /// </summary>
    public void MainButtonPressed()
    {
        NGUITools.PlaySound(Menu01ButtonSound);

        switch (_currentArsenalState)
        {
            case ArsenalExtendedStates.buy:
                OnBuyButtonPressed();
                break;
            case ArsenalExtendedStates.promo:
                OnBuyButtonPressed();
                break;
            case ArsenalExtendedStates.crate:
                WinFromCrateElement.GetComponent<UIMapButton>().OnClick();
                break;

            case ArsenalExtendedStates.bought:
                EquipButtonPressed();
                break;

            case ArsenalExtendedStates.equipped:
                UpgradeWeaponButtonPressed();
                break;

            case ArsenalExtendedStates.delivery:
                DDebug.Log("mnie tu nie powinno byc");
                break;

            case ArsenalExtendedStates.delivered:
                break;

            case ArsenalExtendedStates.play:
                UpgradeWeaponButtonPressed();
                break;

            default:
                DDebug.Log("COS NIE TAK");
                break;
        }
    }

    /// <summary>
    /// Hands skipping the wait to the selected stripe, along with the delivery element it can
    /// update.
    /// </summary>
    public void InstantDeliveryButtonPressed()
    {
        _StripesWithParameters[_currentSelectedUpgradeStripe].DeliveryButtonPressed(item, DeliveryElement.GetComponent<UpgradeDeliveryElement>());
    }

    /// <summary>
    /// Restores the normal button layout and re-runs Show to pick up the delivered state.
    /// </summary>
    public void InstantDelivery()
    {
        DeliveryElement.SetActive(false);
        MainButton.gameObject.SetActive(true);
        Show(item);
    }

    /// <summary>
    /// Compares by reference, so only the item currently shown triggers a refresh.
    /// </summary>
    public void OnWeaponUpgraded(GearItem item, string name, GearItemUpgrade upgrade, int upgradeLevel)
    {
        if (item != null && item == this.item)
        {
            Show(item);
        }
    }

    /// <summary>
    /// Both slot popup callbacks re-run Show, so the owned or equipped layout matches whatever was
    /// chosen.
    /// </summary>
    public void EquipButtonPressed()
    {
        slotSelectionPopup.Show(item as WeaponItem, () => { Show(item); }, () => { Show(item); });
    }

    void UpgradeWeaponButtonPressed()
    {
        _StripesWithParameters[_currentSelectedUpgradeStripe].UpgradeWeaponButtonPressed(item);
    }

    /// <summary>
    /// Setting the delivery state makes MainButtonPressed ignore the hidden button; the element is
    /// pointed at the selected stripe's upgrade type.
    /// </summary>
    public void ShowDeliveryElement()
    {
        _currentArsenalState = ArsenalExtendedStates.delivery;
        DeliveryElement.GetComponent<UpgradeDeliveryElement>().SetItem(item, _StripesWithParameters[_currentSelectedUpgradeStripe].thisType);
        DeliveryElement.SetActive(true);
        MainButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// When equipped, writes "power + diff / max" rich text and sizes three bar markers; otherwise
    /// it writes only "power / max" and returns false. It returns whether recommended power is
    /// already reached, which UpdateParameterStripe uses for the play state. A null item returns
    /// false.
    /// </summary>
    private bool UpdateTotalPower(int _totalPowerDiff)
    {
        if (item != null)
        {
            if (_currentMainArsenalState == ArsenalMainStates.equipped)
            {
                WeaponItem weapon = (item as WeaponItem);

                string diffStr = _totalPowerDiff != 0 ? " + " + _totalPowerDiff + " " : string.Empty;

                UpgradeTotalPowerText.text = " <size=35><color=white>" + (item as WeaponItem).WeaponPower + "</color><color=orange>" + diffStr + "</color></size>/" + (item as WeaponItem).MaxWeaponPower;

                float legthOfStripe = UpgradeTotalPowerStripes[0].rect.width;
                // Fractions are measured above base power: with base 100, max 300 and power 200,
                // the current fraction is 0.5.
                float currentStripePercent = (float)(weapon.WeaponPower - weapon.weaponBasePower) / (float)(weapon.MaxWeaponPower - weapon.weaponBasePower);
                float goalStripePercent = (float)(weapon.WeaponPower - weapon.weaponBasePower + _totalPowerDiff) / (float)(weapon.MaxWeaponPower - weapon.weaponBasePower);
                float recomendedStripePercent = (GetRecomendedWeaponPower() - weapon.weaponBasePower) / (weapon.MaxWeaponPower - weapon.weaponBasePower);

                // Each fraction becomes a right inset of (1 - fraction) * width * 0.7. Width 400
                // and fraction 0.5 give 140, so more power leaves a smaller gap.
                currentStripePercent = (1 - currentStripePercent) * legthOfStripe * 0.7f;
                goalStripePercent = (1 - goalStripePercent) * legthOfStripe * 0.7f;
                recomendedStripePercent = (1 - recomendedStripePercent) * legthOfStripe * 0.7f;

                // Only the recommended marker is clamped to 0..width, because the recommended
                // power is not bounded by this weapon's base-to-max range.
                recomendedStripePercent = Mathf.Clamp(recomendedStripePercent, 0, legthOfStripe);

                UpgradeTotalPowerStripes[1].offsetMax = new Vector2(-recomendedStripePercent, 0);
                UpgradeTotalPowerStripes[2].offsetMax = new Vector2(-goalStripePercent, 0);
                UpgradeTotalPowerStripes[3].offsetMax = new Vector2(-currentStripePercent, 0);

                return GetRecomendedWeaponPower() <= weapon.WeaponPower;
            }
            else
            {
                MainTotalPowerText.text = " <size=35><color=white>" + (item as WeaponItem).WeaponPower + "</color></size>/" + (item as WeaponItem).MaxWeaponPower;
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    #region buy/promo
    /// <summary>
    /// Captures the promo status at click time. If the currency covers currentWeaponPrice, it opens
    /// a confirmation; otherwise a purchase popup opens first and the confirmation follows from its
    /// callback.
    /// </summary>
    private void OnBuyButtonPressed()
    {
        bool isItemPromoted = WeaponArsenalPromoManager.IsPromoFor(item);

        EvtDelegate onSuccess = () =>
        {
            slotSelectionPopup.Show(currentWeapon, () => { Show(item); }, () => { Show(item); });
        };

        float currency = (item.CurrencyTypeIsSoft) ? UserPreferences.SoftCurrency : UserPreferences.HardCurrency;

        if (currentWeaponPrice <= currency)
        {
            PopupLoader.PopupDelegate<ConfirmationPopup> confirmationPopup = (popup) =>
            {
                // The promo price is written into the item just before the confirmation shows, and
                // both cancel paths undo it.
                if (isItemPromoted)
                {
                    SetItemPromoPrice(currentWeaponPrice);
                }

                // On confirm, a successful BuyItem opens slot selection through onSuccess; cancel
                // restores the list price.
                popup.Show(item,
                () => { if (PersistentDataAccessors.BuyItem(item)) { onSuccess.Invoke(); } },
                () => { SetOriginalItemPrice(); });
            };

            PopupLoader.Instance.GetPopup<ConfirmationPopup>(confirmationPopup);
        }
        else
        {
            PopupLoader.PopupDelegate<PurchasePopup> purchasePopup = (_purchasePopup) =>
            {
                // This popup's callback opens the same confirmation, which here also restores the
                // list price if BuyItem fails.
                PurchasePopup.Instance.Show(currentWeaponPrice, item.CurrencyTypeIsSoft, "BUY_GEAR", () =>
                {
                    PopupLoader.PopupDelegate<ConfirmationPopup> confirmationPopup = (popup) =>
                    {
                        if (isItemPromoted)
                        {
                            SetItemPromoPrice(currentWeaponPrice);
                        }

                        popup.Show(item,
                        () => { if (PersistentDataAccessors.BuyItem(item)) { onSuccess.Invoke(); } else { SetOriginalItemPrice(); } },
                        () => { SetOriginalItemPrice(); });
                    };

                    PopupLoader.Instance.GetPopup<ConfirmationPopup>(confirmationPopup);
                });
            };

            PopupLoader.Instance.GetPopup<PurchasePopup>(purchasePopup);
        }
    }

    /// <summary>
    /// Saves the current item price in originalItemPrice, then writes the given price into the
    /// item.
    /// </summary>
    private void SetItemPromoPrice(int price)
    {
        originalItemPrice = item.Price;
        item.Price = price;
    }

    /// <summary>
    /// Does nothing while originalItemPrice is -1, so the repeated calls from cancel, disable and
    /// destroy restore at most once.
    /// </summary>
    private void SetOriginalItemPrice()
    {
        if (originalItemPrice < 0)
            return;

        item.Price = originalItemPrice;
        originalItemPrice = -1;
    }
    #endregion

    public void SetCurrentButtonToCurrent(int numberOfButton)
    {
    }

    public void SwitchBetweenSkinsAndArsenalButtonPressed(bool isFromArsenal)
    {
        NGUITools.PlaySound(Menu01ButtonSound);

        SwitchBetweenSkinsAndArsenal(isFromArsenal);
    }


    /// <summary>
    /// Acts only when the camera zoom allows full screen. True shows skins; false returns to the
    /// arsenal, first running SkinsUI's exit handler if the skins panel is open.
    /// </summary>
    public void SwitchBetweenSkinsAndArsenal(bool isFromArsenal)
    {
        if (CameraMenuZoom.instance.CanFullScreen)
        {
            if (!isFromArsenal && SkinsPanelParent.activeSelf)
            {
                SkinsPanelParent.GetComponent<SkinsUI>().OnExitFormSkins();
            }

            UpdateSkinAndArsenalPanel(isFromArsenal);
        }
    }

    /// <summary>
    /// Toggles the two panels opposite each other and sets the camera view mode; returning to the
    /// arsenal reselects the current stripe.
    /// </summary>
    void UpdateSkinAndArsenalPanel(bool isFromArsenal)
    {
        SkinsPanelParent.SetActive(isFromArsenal);
        MainArsenalPanelParent.SetActive(!isFromArsenal);
        CameraMenuZoom.instance.ChangeViewMode(isFromArsenal);

        if (!isFromArsenal)
        {
            UpdateParametersStripes(_currentSelectedUpgradeStripe);
        }
    }

    /// <summary>
    /// After the tutorial, a double tap flips the panels: an open arsenal switches to skins, and
    /// open skins switch back.
    /// </summary>
    public void DoubleTap()
    {
        if (TutorialManager.TutorialPassed())
        {
            SwitchBetweenSkinsAndArsenal(MainArsenalPanelParent.activeSelf);
        }
    }

    public void PlayButtonPressed()
    {
        NGUITools.PlaySound(Menu01ButtonSound);
        UIMap.Show("worldView");
    }
}
