/*
 * Shows the skins of the weapon in the arsenal's current item view as a scrollable row of buttons,
 * each with a 3D preview, a name and an owned or equipped badge. It lets the player preview, buy
 * and equip a skin. OnEnable calls ShowSkinsPanel, which restores the previous weapon's equipped
 * skin and rebinds to the navigator's current weapon container. It then fills one button per skin
 * and keeps scrolling and selection off until the gun loader queue is done or a counter limit is
 * hit. ButtonPressed previews a skin and chooses between the buy and equip buttons; buying goes
 * through confirmation or top-up popups and then equips the skin.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Per-slot bundle of references for one skin button; SkinNumber is the slot index, and Skin is
/// null while the slot is unused.
/// </summary>
public class SkinsButtons {
    public WeaponSkin Skin;
    public string SkinStatus;
    public int SkinNumber;
    public Button SkinButton;
    public UILabel SkinNameText;
    public Image BorderImage;
    public GameObject PlaceForWeapon;
    public GameObject ScreenContainer;

    public SkinsButtons(int number) {
        SkinNumber = number;
    }
}


public class SkinsUI : MonoBehaviour {


    private ArsenalUI _arsenal;
    private SwitchNavigatorClass _navigator;
    private Button[] skinsButtons = new Button[11];
    /// <summary>
    /// Ten slots bound in Init to the first ten children of _SkinsButtonsParent; ShowSkinsPanel
    /// indexes them by skin position, so a weapon may list at most ten skins.
    /// </summary>
    private SkinsButtons[] skinsButtonsContainers = new SkinsButtons[10];
    private Texture2D[] screenShots = new Texture2D[11];

    #region Inspector editable variables
    [SerializeField]
    private GameObject _SkinsButtonsParent;

    [SerializeField]
    private Button BuySkinButton;

    [SerializeField]
    private Button EquipSkinButton;

    [SerializeField]
    private Text SkinCostText;

    [SerializeField]
    private GameObject SoftCurrencyIcon;

    [SerializeField]
    private GameObject HardCurrencyIcon;

    public Color greyColor;
    public Color orangeColor;
    #endregion Inspector editable variables

    #region Instance variables
    /// <summary>
    /// Number of buttons filled by the last ShowSkinsPanel call; 0 when the weapon has a single
    /// skin.
    /// </summary>
    public int _CurrentButtonsCount;

    /// <summary>
    /// Container and weapon being previewed; ShowSkinsPanel reads the previous values before
    /// replacing them.
    /// </summary>
    public WeaponContainerScript _conteiner;
    public WeaponItem _weapon;

    /// <summary>
    /// Skin of the last pressed button, which is what buy and equip act on.
    /// </summary>
    private WeaponSkin _skin;

    private Vector3 _scrollPanelStartPosition;
    private bool inited;

    /// <summary>
    /// Index of the button with the orange border; its border is reset to grey whenever the panel
    /// is rebuilt.
    /// </summary>
    private int _currentPressedButton;
    private int currentWeaponPrice;
    

    /// <summary>
    /// -1 means no promo price is currently applied to a skin.
    /// </summary>
    private int originalItemPrice = -1;
    #endregion Instance variables

    #region Unity lifecycle
    private void Awake() {
        Init();

        EvtBase<EvtDelegate<string, string>>.Register("PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT", new EvtDelegate<string, string>(OnItemEquippedToSlot));
    }
    private void OnDestroy() {
    }
    #endregion Unity lifecycle

    private void OnItemEquippedToSlot(string a, string b) {

    }

    /// <summary>
    /// Guarded by inited. Binds container i to child i of _SkinsButtonsParent; each child needs a
    /// UILabel, a BackgroundBorder and a PlaceForWeapon.
    /// </summary>
    private void Init() {
        if (inited) {
            return;
        }

        inited = true;

        _arsenal = GetComponentInParent<ArsenalUI>();
        _navigator = GetComponentInParent<SwitchNavigatorClass>();

            _scrollPanelStartPosition = _SkinsButtonsParent.GetComponent<RectTransform>().localPosition;

            for (int i = 0; i < skinsButtonsContainers.Length; i++) {
                skinsButtonsContainers[i] = new SkinsButtons(i);
                skinsButtonsContainers[i].SkinButton = _SkinsButtonsParent.transform.GetChild(i).GetComponent<Button>();
                skinsButtonsContainers[i].SkinNameText = skinsButtonsContainers[i].SkinButton.transform.GetComponentInChildren<UILabel>();
                skinsButtonsContainers[i].BorderImage = skinsButtonsContainers[i].SkinButton.transform.FindChild("BackgroundBorder").GetComponent<Image>();
                skinsButtonsContainers[i].PlaceForWeapon = skinsButtonsContainers[i].SkinButton.transform.FindChild("PlaceForWeapon").gameObject;
            }
    }

    /// <summary>
    /// Hides every button and forgets its skin, so slots beyond the current weapon's skin count
    /// stay hidden.
    /// </summary>
    private void ClearSkinsButtonsContainers() {
        for (int i = 0; i < skinsButtonsContainers.Length; i++) {
            skinsButtonsContainers[i].Skin = null;
            skinsButtonsContainers[i].SkinButton.gameObject.SetActive(false);
        }
    }

    private void ReleasePreviousSkins(int count) {
    }
    #region Unity lifecycle
    /// <summary>
    /// Every opening of the panel rebuilds it for whatever weapon is current.
    /// </summary>
    private void OnEnable() {
        if (!inited) {
            Init();
        }
        ShowSkinsPanel();
    }
    #endregion Unity lifecycle

    private void UpdateStatusAllButtonsForCurrentWeapon() {
        for (int i = 0; i < _weapon.availableSkins.Length; i++) {
            CheckAndUpdateButtonStatus(skinsButtonsContainers[i].SkinButton.gameObject, skinsButtonsContainers[i].Skin);
        }
    }

    /// <summary>
    /// The badge is visible only when the skin is unlocked and the weapon is bought; it reads
    /// equipped for the equipped skin and owned otherwise.
    /// </summary>
    private void CheckAndUpdateButtonStatus(GameObject button, WeaponSkin skin) {
        if (!PersistentDataAccessors.IsSkinLocked(skin.uniqueKey) && PersistentDataAccessors.ItemIsBought(_weapon)) {
            button.transform.FindChild("SkinStatus").gameObject.SetActive(true);
            if (PersistentDataAccessors.GetEquippedSkinItem(_weapon) == skin) {
                button.transform.FindChild("SkinStatus").GetComponentInChildren<UUIExtendedLocalize>(true).SetKey("arsenalequipped");
            }
            else {
                button.transform.FindChild("SkinStatus").GetComponentInChildren<UUIExtendedLocalize>(true).SetKey("owned");
            }
        }
        else {
            button.transform.FindChild("SkinStatus").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Blocks skin selection while the loader queue is busy. It yields a frame only while the
    /// loader is loading the current weapon, and stops after 500 iterations. Then it enables
    /// scrolling and selection again.
    /// </summary>
    private IEnumerator EnableScrollRect() {
        _canPutOnSkin = false;
        int watchDogCounter = 0;
        while (GunPrefabLoaderToMenuScript.instance.IsLoadingQueue) {
            
            if (GunPrefabLoaderToMenuScript.instance.CurrentLoadingWeapon == ArsenalUI.instance.CurrentWeapon.itemKey) {
                yield return new WaitForEndOfFrame();
            }
            watchDogCounter++;
            if (watchDogCounter > 500) {
                break;
            }
        }
        _SkinsButtonsParent.transform.parent.GetComponent<ScrollRect>().enabled = true;
        _canPutOnSkin = true;
    }

    /// <summary>
    /// Before switching, puts the equipped skin back on the previous container so an unbought
    /// preview doesn't remain on it. It then rebinds to the navigator's current item.
    /// </summary>
    private void ShowSkinsPanel() {
        _SkinsButtonsParent.transform.parent.GetComponent<ScrollRect>().enabled = false;
        if (_weapon != null) {
            _conteiner.LoadSkinFromBundle(PersistentDataAccessors.GetEquippedSkinItem(_weapon).inGameMaterialName);
            if (_weapon != _conteiner._weapon) {
                ReleasePreviousSkins(_weapon.availableSkins.Length);
            }
        }
        _conteiner = _navigator.CurrentItemGraphic.GetComponent<WeaponContainerScript>();
        _weapon = _conteiner._weapon;
        ClearSkinsButtonsContainers();

        skinsButtonsContainers[_currentPressedButton].BorderImage.color = greyColor;

        // The first skin in the list is always unlocked when the panel opens.
        if (PersistentDataAccessors.IsSkinLocked(_weapon.availableSkins[0].uniqueKey)) {
            PersistentDataAccessors.UnlockSkin(_weapon.availableSkins[0].uniqueKey);
        }
        BuySkinButton.gameObject.SetActive(false);
        EquipSkinButton.gameObject.SetActive(false);

        int buttonNumber = 0;

        // Buttons are filled only when the weapon has more than one skin.
        if (_weapon.availableSkins.Length > 1) {
            foreach (WeaponSkin skin in _weapon.availableSkins) {
                skinsButtonsContainers[buttonNumber].SkinButton.gameObject.SetActive(true);
                skinsButtonsContainers[buttonNumber].SkinNameText.text = skin.displayName.ToUpper();
                GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(skinsButtonsContainers[buttonNumber].PlaceForWeapon, _weapon, 2f, (WeaponPreviewType)122, skin, 13);

                skinsButtonsContainers[buttonNumber].Skin = skin;

                CheckAndUpdateButtonStatus(skinsButtonsContainers[buttonNumber].SkinButton.gameObject, skin);

                StartCoroutine(HideAndShowNGUI(skinsButtonsContainers[buttonNumber].SkinButton.gameObject));
                buttonNumber++;
            }
        }
        _CurrentButtonsCount = buttonNumber;
        // The row is widened by 430 per button, less 1580, clamped at 0: 3 buttons give -290,
        // clamped to 0, and 5 buttons give 570.
        _SkinsButtonsParent.GetComponent<RectTransform>().offsetMax = new Vector2(Mathf.Clamp(430 * _CurrentButtonsCount - 1600 + 20, 0, 10000), 0);
        _SkinsButtonsParent.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        StartCoroutine(EnableScrollRect());
    }

    /// <summary>
    /// Deactivates the button for one frame and then reactivates it.
    /// </summary>
    private IEnumerator HideAndShowNGUI(GameObject objectWithNGUI) {
        objectWithNGUI.SetActive(false);
        yield return null;
        objectWithNGUI.SetActive(true);
    }

    private bool _canPutOnSkin;
    /// <summary>
    /// Ignored until EnableScrollRect finishes. Moves the orange border and previews the skin on
    /// the container. For an unbought weapon or the equipped skin, neither button shows; an
    /// unlocked skin gets Equip, and a locked one gets Buy with its price and currency icon.
    /// </summary>
    public void ButtonPressed(int number) {
        if (!_canPutOnSkin) {
            return;
        }
        NGUITools.PlaySound(ArsenalUI.instance.Menu01ButtonSound);

        skinsButtonsContainers[_currentPressedButton].BorderImage.color = greyColor;
        skinsButtonsContainers[number].BorderImage.color = orangeColor;
        _currentPressedButton = number;
        _conteiner.LoadSkinFromBundle(skinsButtonsContainers[number].Skin.inGameMaterialName);
        _skin = skinsButtonsContainers[number].Skin;

        if (PersistentDataAccessors.ItemIsBought(_weapon)) {
            if (PersistentDataAccessors.GetEquippedSkinItem(_weapon) == _skin) {
                BuySkinButton.gameObject.SetActive(false);
                EquipSkinButton.gameObject.SetActive(false);
            }
            else if (!PersistentDataAccessors.IsSkinLocked(_skin.uniqueKey)) {
                BuySkinButton.gameObject.SetActive(false);
                EquipSkinButton.gameObject.SetActive(true);
            }
            else {
                SoftCurrencyIcon.gameObject.SetActive(_skin.CurrencyTypeIsSoft);
                HardCurrencyIcon.gameObject.SetActive(!_skin.CurrencyTypeIsSoft);
                SkinCostText.text = _skin.Price.ToString();

                BuySkinButton.gameObject.SetActive(true);
                EquipSkinButton.gameObject.SetActive(false);
            }
        }
        else {
            BuySkinButton.gameObject.SetActive(false);
            EquipSkinButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Restores the equipped skin on the container so a previewed skin doesn't stay after leaving.
    /// </summary>
    public void OnExitFormSkins() {
        if ((_conteiner != null) && (_weapon != null)) {
            _conteiner.LoadSkinFromBundle(PersistentDataAccessors.GetEquippedSkinItem(_weapon).inGameMaterialName);
        }
    }

    public void OnEquipeButtonPressed() {
        NGUITools.PlaySound(ArsenalUI.instance.Menu01ButtonSound);
        EquipCurrentSkin();
    }

    /// <summary>
    /// Saves the skin choice. When the weapon is EquipmentManager's primary or secondary weapon, it
    /// is equipped to a slot again through EquipItemToSlot, and then every badge is refreshed.
    /// </summary>
    private void EquipCurrentSkin() {
        EquipSkinButton.gameObject.SetActive(false);
        BuySkinButton.gameObject.SetActive(false);
        PersistentDataAccessors.SetEquippedSkin(_weapon.itemKey, _skin.uniqueKey);
        if (EquipmentManager.Instance.GetPrimaryWeapon() == _weapon) {
            PersistentDataAccessors.EquipItemToSlot("pistol", _weapon.itemKey);
        }
        else if (EquipmentManager.Instance.GetSecondaryWeapon() == _weapon) {
            PersistentDataAccessors.EquipItemToSlot("weapon", _weapon.itemKey);
        }

        UpdateStatusAllButtonsForCurrentWeapon();
    }

    /// <summary>
    /// Compares the price with the soft or hard balance, depending on the skin's currency. If the
    /// balance covers it, a confirmation opens; otherwise a purchase popup opens and leads to that
    /// confirmation. A successful BuyItem equips the skin.
    /// </summary>
    public void OnBuyButtonPressed() {
        NGUITools.PlaySound(ArsenalUI.instance.Menu01ButtonSound);

        bool isItemPromoted = false;
        int currentWeaponPrice = _skin.Price;

        var onSuccess = new EvtDelegate(() => {
            EquipCurrentSkin();
        });
        var balance = _skin.CurrencyTypeIsSoft ? UserPreferences.SoftCurrency : UserPreferences.HardCurrency;
        if (currentWeaponPrice <= balance) {
            PopupLoader.Instance.GetPopup<ConfirmationPopup>(popup => {
                if (isItemPromoted) {
                    SetItemPromoPrice(currentWeaponPrice, _skin);
                }
                popup.Show(
                    _skin,
                    () => {
                        if (PersistentDataAccessors.BuyItem(_skin)) {
                            onSuccess();
                        }
                    },
                    () => {
                        // Restores the price only if SetItemPromoPrice replaced it; otherwise this
                        // returns at once.
                        SetOriginalItemPrice(_skin);
                    }
                );
            });
        }
        else {
            PopupLoader.Instance.GetPopup<PurchasePopup>(purchasePopup => {
                PurchasePopup.Instance.Show(
                    currentWeaponPrice,
                    _skin.CurrencyTypeIsSoft,
                    "BUY_SKIN",
                    () => {
                        PopupLoader.Instance.GetPopup<ConfirmationPopup>(popup => {
                            if (isItemPromoted) {
                                SetItemPromoPrice(currentWeaponPrice, _skin);
                            }
                            popup.Show(
                                _skin,
                                () => {
                                    if (PersistentDataAccessors.BuyItem(_skin)) {
                                        onSuccess();
                                    }
                                    else {
                                        SetOriginalItemPrice(_skin);
                                    }
                                },
                                () => {
                                    SetOriginalItemPrice(_skin);
                                }
                            );
                        });
                    }
                );
            });
        }
    }

    /// <summary>
    /// Stores the list price and applies the given one: a 500 skin promoted to 300 shows 300 until
    /// SetOriginalItemPrice runs.
    /// </summary>
    private void SetItemPromoPrice(int price, WeaponSkin item) {
        originalItemPrice = item.Price;
        item.Price = price;
    }

    /// <summary>
    /// Restores the stored price once and resets the marker to -1, so repeated calls do nothing:
    /// after the 300 promo, Price returns to 500.
    /// </summary>
    private void SetOriginalItemPrice(WeaponSkin item) {
        if (originalItemPrice < 0) {
            return;
        }
        item.Price = originalItemPrice;
        originalItemPrice = -1;
    }
}
