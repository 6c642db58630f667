/*
 * Shows the remaining time and instant price for one item's pending upgrade delivery and offers
 * skip and rewarded-ad options. SetItem supplies the item and state name and chooses which buttons
 * show; LabelUpdate reads them from OnEnable onward. While enabled, LabelUpdate polls the stored
 * delivery time every 0.3 s to refresh the labels, and once time is up it schedules Safeguard. A
 * finished rewarded ad calls AddComplited, which hides the faster-delivery button and calls
 * DivideCurrentTimeUntilUpgradeDelivery.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityHelpers;

public class UpgradeDeliveryElement : MonoBehaviour
{
    private const float refreshRate = 0.3f;

    [SerializeField] private Text          deliveryPrice;
    [SerializeField] private Text          deliveryTime;
    [SerializeField] private GameObject    SkipNowForEaglesButton;
    [SerializeField] private GameObject    SkipNowForFreeButton;
    [SerializeField] private GameObject    FastDeliveryButton;

    public GearItem item;
    public string stateName;

    private static PopupLoader.PopupDelegate<ConfirmMonit> showAdvertsNotAvailablePopup;
    private static PopupLoader.PopupDelegate<ConfirmMonit> showAdvertsSucceedPopup;

    private long timeLeft = -1L;
    private int instantDeliveryPrice = -1;

    private void Start()
    {
    }

    public void SetItem(GearItem item, string stateName)
    {
        this.item      = item;
        this.stateName = stateName;

        int itemUpgradeLevel = PersistentDataAccessors.IsItemUpgraded(item, stateName);

        // The free path applies only when the item has freeFirstUpgrade and is still at level 0;
        // it shows the free skip button and hides both the paid skip and faster-delivery buttons.
        bool shouldFreeUpgrade = (item.freeFirstUpgrade && (itemUpgradeLevel == 0));

        SkipNowForEaglesButton.SetActive(!shouldFreeUpgrade);
        SkipNowForFreeButton.SetActive(shouldFreeUpgrade);
        // The key includes the upgrade level, so faster-delivery use is tracked separately for
        // each level of each item and state.
        string advertAttempsKey = item.itemKey + "_" + stateName + "_" + itemUpgradeLevel;
        FastDeliveryButton.SetActive(!DailyChallengeController.GetFasterUpgradeDelivery(advertAttempsKey) && !shouldFreeUpgrade);
    }

    private void OnEnable()
    {
        LabelUpdate();
        // The first call fills the labels at once; the repeating invoke then refreshes them every
        // refreshRate seconds.
        InvokeRepeating("LabelUpdate", refreshRate, refreshRate);
    }

    private void OnDestroy()
    {
        CancelInvoke("LabelUpdate");
    }

    private void OnRewardedAddsNotAvailable()
    {
        PopupLoader.PopupDelegate<ConfirmMonit> showAdvertsNotAvailablePopup =
            delegate(ConfirmMonit confirmMonit)
        {
            confirmMonit.Show(Localization.Get("VideoAdFasterDeliveryPopupHeader"),
                Localization.Get("VideoAdPopupNoAd"), true);
        };
        PopupLoader.Instance.GetPopup(showAdvertsNotAvailablePopup);
    }

    public void FasterDeliveryButtonClicked()
    {
        // With no Adverts instance the not-available popup is shown and no ad is requested.
        if (Adverts.instance == null)
        {
            OnRewardedAddsNotAvailable();
            return;
        }
        
        PopupLoader.PopupDelegate<AdvertPopup> delegateShowAdvert = delegate (AdvertPopup advert)
        {
            // On success the delivery is shortened and an analytics bonus event is dispatched; on
            // a load failure the not-available popup is shown instead.
            advert.Show(Adverts.Type.rewarded, "YOUR_REWARDED_AD_UNIT_ID", 
                //Callback called when the add finished:
                delegate
                {
                    AddComplited();
                    Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "fasterDeliveryForVideoBonus", 0, 0);      
                },
            //Callback called when the add finished with error:
                null,
                //Callback called when the ad presentation finishes with failure (usually this means that the ad cannot be loaded from the server
                delegate {
                    OnRewardedAddsNotAvailable();
                }, true);
        };
        PopupLoader.Instance.GetPopup(delegateShowAdvert);
    }

    private void AddComplited(string name = " ", int soft = 0, int hard = 0)
    {
        FastDeliveryButton.SetActive(false);

        PersistentDataAccessors.DivideCurrentTimeUntilUpgradeDelivery(item, stateName);
        PopupLoader.PopupDelegate<ConfirmMonit> showAdvertsSucceedPopup = delegate (ConfirmMonit confirmMonit)
        {
            // The space fills the text's first format placeholder.
            confirmMonit.Show(Localization.Get("VideoAdFasterDeliveryPopupHeader"), string.Format(Localization.Get("VideoAdFasterDeliveryPopupText"), " "), true);
        };
        PopupLoader.Instance.GetPopup(showAdvertsSucceedPopup);

    }

    private void LabelUpdate()
    {
        // Overdue deliveries clamp to 0, so the label shows 0:00 and the price is computed for
        // zero time.
        timeLeft = Math.Max(PersistentDataAccessors.TimeUntilUpgradeDelivery(item, stateName), 0);
        
        // For example, 125 s gives 2 minutes and 5 seconds, shown as 2:05 because seconds below 10
        // get a leading zero.
        long minutes = timeLeft / 60;
        long seconds = timeLeft % 60;
        
        if (timeLeft <= 0
            || !PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, stateName))
        {
            // Every tick in this state schedules another Safeguard check one refresh interval
            // later, so the checks repeat until the component stops updating.
            Delayed.Call(refreshRate, () => Safeguard(stateName));
        }

        instantDeliveryPrice = DailyChallengeController.ConvertAwaitingTimeToInstantDeliveryPrice(timeLeft);
        deliveryPrice.text = instantDeliveryPrice.ToString();
        deliveryTime.text = minutes + ":" + (seconds < 10 ? "0" + seconds : seconds + "");
    }

    /// <summary>
    /// Returns the price cached by the last update; it computes one only while the cache is still
    /// -1, and returns 0 when no item is set.
    /// </summary>
    public int GetInstantDeliveryPrice()
    {
        if (instantDeliveryPrice >= 0)
            return instantDeliveryPrice;

        if (item == null)
            return 0;

        timeLeft = Math.Max(PersistentDataAccessors.TimeUntilUpgradeDelivery(item, stateName), 0);
        
        return instantDeliveryPrice = DailyChallengeController.ConvertAwaitingTimeToInstantDeliveryPrice(timeLeft);
    }

    /// <summary>
    /// Acts only if the stored record still says waiting and the time left is -0.3 s or less. It
    /// then upgrades through the item's _deliveryTime_local key and accepts the delivery.
    /// </summary>
    private void Safeguard(string stateName)
    {
        if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, stateName)
            && PersistentDataAccessors.TimeUntilUpgradeDelivery(item, stateName) <= -0.3f)
        {
            string key = item.itemKey + "_" + stateName + "_deliveryTime_local";
            DDebug.LogWarning("Item delivery failed. Safeguard had to be used: " + item.itemKey + "_" + stateName + " Time: " +
                      PersistentDataAccessors.TimeUntilUpgradeDelivery(item, stateName), LogTags.upgrades);
            DailyChallengeController.UpgradeItem(key);
            PersistentDataAccessors.AcceptUpgradeDelivery(item, stateName);
        }
    }
}
