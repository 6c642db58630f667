/*
 * Shows the player's grenade, medkit and adrenaline counts as labels and radial fill sprites. A
 * button click uses the item, or opens a purchase popup when its count is zero. Start sets button
 * visibility from the mission set and inventory, wires each click handler and does a first
 * refresh. The labels are also refreshed whenever UPDATE_BOOSTS_COUNT fires. UseItem sets the
 * buyClicked flag when it opens a popup, and UnpauseAndUnlockButton clears it when the popup
 * closes.
 */
using UnityEngine;

public class BoostItemDisplay : MonoBehaviour
{
    /// <summary>
    /// In the harbor set, a main mission index below this value starts with the boost buttons
    /// hidden.
    /// </summary>
    public const int showAfterWhichMission = 2;

    public struct Events
    {
        public const string UPDATE_BOOSTS_COUNT = "BoostItemDisplay.UPDATE_BOOSTS_COUNT";
    }
    
    // UI components
    public UILabel grenades;
    public UILabel medkits;
    public UILabel adrenalines;

    public UIButtonDelegate grenadeDelegate;
    public UIButtonDelegate medkitDelegate;
    public UIButtonDelegate adrenilneDelegate;

    public GearItem grenadeItem = null;
    public GearItem medkitItem = null;
    public GearItem adrenilneItem = null;

    public UISprite grenadesRadial = null;
    public UISprite medkitsRadial = null;
    public UISprite adrenalinesRadial = null;

    public AudioSource adrenalineUseSound;
    public AudioSource medkitUseSound;

    private bool buyClicked;

    [Header("In Game variables: (null in main menu)")]
    public int maxBoosts = 5;
    
    void Start()
    {
        // In the MainMenu scene, visibility is left as set up and only the handlers below are
        // wired.
        if (!UnityHelpers.SceneHelpers.IsCurrentScene("MainMenu"))
        {
            if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.name.ToLower() == "harbor")
            {
                // get current mission and if < 2 disable boost powerups
                int currentMissionIndex = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.GetCurrentMainMissionIndex();

                if (currentMissionIndex < showAfterWhichMission) // currentMission < 2 (i.e do not show after mission 1 as per sheet)
                {
                    this.adrenilneDelegate.gameObject.SetActive(false);
                    this.grenadeDelegate.gameObject.SetActive(false);
                    this.medkitDelegate.gameObject.SetActive(false);
                }    
            }
            

            // show in all sets when greater than show after mission
            if (EquipmentManager.Instance.GetInventoryItemCount(adrenilneItem) > 0 ||
                EquipmentManager.Instance.GetInventoryItemCount(grenadeItem) > 0 ||
                EquipmentManager.Instance.GetInventoryItemCount(medkitItem) > 0)
            {
                // This check runs after the harbor check, so owning at least one of any boost
                // brings all three buttons back, even when the check above hid them.
                this.adrenilneDelegate.gameObject.SetActive(true);
                this.grenadeDelegate.gameObject.SetActive(true);
                this.medkitDelegate.gameObject.SetActive(true);
            }
        }

        // A button gets a click handler and an initial refresh only when its radial sprite is also
        // assigned, since UseItem and UpdateItemInfo both write to the radial.
        if (grenadeDelegate && grenadesRadial)
        {
            grenadeDelegate.onClickHandler = () => { UseItem(grenadeItem, grenades, grenadesRadial); };
            UpdateItemInfo(grenadeItem, grenades, grenadesRadial);
        }

        if (medkitDelegate && medkitsRadial)
        {
            medkitDelegate.onClickHandler = () => { UseItem(medkitItem, medkits, medkitsRadial); };
            UpdateItemInfo(medkitItem, medkits, medkitsRadial);
        }

        if (adrenilneDelegate && adrenalinesRadial)
        {
            adrenilneDelegate.onClickHandler = () => { UseItem(adrenilneItem, adrenalines, adrenalinesRadial); };
            UpdateItemInfo(adrenilneItem, adrenalines, adrenalinesRadial);
        }

        // This listener is registered in Start and removed in OnDestroy, so use sounds keep
        // playing while the object is disabled.
        Evt<GearItem>.Register("activateBonus", OnPowerupUsed);
    }

    private void OnEnable()
    {
        // OnEnable runs before Start, so this first refresh sets only the labels; the radial fills
        // are first set in Start.
        Evt.Register(Events.UPDATE_BOOSTS_COUNT, UpdateBoostsCount);
        UpdateBoostsCount();
    }

    private void UpdateBoostsCount()
    {
        grenades.text = EquipmentManager.Instance.GetInventoryItemCount(grenadeItem).ToString();
        medkits.text = EquipmentManager.Instance.GetInventoryItemCount(medkitItem).ToString();
        adrenalines.text = EquipmentManager.Instance.GetInventoryItemCount(adrenilneItem).ToString();
    }

    private void OnDestroy()
    {
        Evt.Unregister(Events.UPDATE_BOOSTS_COUNT, UpdateBoostsCount);
        Evt<GearItem>.Unregister("activateBonus", OnPowerupUsed);
    }
    
    private void UseItem(GearItem item, UILabel label, UISprite radial)
    {
        int count = EquipmentManager.Instance.GetInventoryItemCount(item);
        // buyClicked stays true until the popup's confirm or cancel delegate runs
        // UnpauseAndUnlockButton.
        if (count <= 0 && !buyClicked) // make sure the same buy popup won't be called more than once per click
        {
            this.BuyBoostPack(item, label, radial);
            buyClicked = true;
        }
        else
        {
            EquipmentManager.Instance.UseInventoryItem(item);
        }

        // The refresh runs after either branch; after a purchase, the confirm delegate refreshes
        // again once the new item is owned.
        UpdateItemInfo(item, label, radial);
    }

    private void UpdateItemInfo(GearItem item, UILabel label, UISprite radial)
    {
        int count = EquipmentManager.Instance.GetInventoryItemCount(item);
        label.text = count.ToString();

        // With maxBoosts 5, a count of 3 gives 3 / 5 * 0.9 = 0.54, so a full stock reaches 0.9.
        radial.fillAmount = (count / (float)maxBoosts) * 0.9f; // sprite is a circle with missing bit
    }

    private void BuyBoostPack(GearItem item, UILabel label, UISprite radial)
    {
        // Gameplay is paused while the popup is open and resumed by UnpauseAndUnlockButton on
        // either outcome.
        UnityHelpers.MonoSingleton<PlayerManager>.instance.Pause(false);

        PopupLoader.PopupDelegate<PurchasePopup> callback = (purchasePopup) =>
        {
            purchasePopup.Show(item.Price,
                false,
                "BUY_BOOST", // title key
                new EvtDelegate(() =>
                {
                    this.UpdateItemInfo(item, label, radial); // refresh the data on confirm also since user now has a new item
                    UnpauseAndUnlockButton();
                }),
                new EvtDelegate(UnpauseAndUnlockButton),
                item.itemKey);
        };

        // The popup arrives through the callback, so Show runs when PopupLoader supplies the
        // PurchasePopup instance.
        PopupLoader.Instance.GetPopup<PurchasePopup>(callback);
    }

    private void UnpauseAndUnlockButton()
    {
        buyClicked = false;
        UnityHelpers.MonoSingleton<PlayerManager>.instance.Resume(false);
    }

    private void OnPowerupUsed(GearItem item)
    {
        // Only medkit and bullet-time items have sounds; any other GearItem type plays nothing.
        MedikitItem medkit = item as MedikitItem;
        if (medkit != null)
        {
            medkitUseSound.Play();
            return;
        }

        BulletTimeItem bulletTime = item as BulletTimeItem;
        if (bulletTime != null)
        {
            adrenalineUseSound.Play();
            return;
        }
    }
}
