/*
 * Wires marker views to game systems that decide whether each notification type is pending. Awake
 * initializes every serialized view and indexes it by type in a static dictionary, alongside a
 * static Instance that the static helpers require. Start checks two types once and then polls six
 * types in a loop. Each check either activates a view, sets its count, or dispatches that view's
 * deactivation event. Parent markers are refreshed after each change so their summed counters stay
 * current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Klasa odpowiedzialana za sprawdzanie i animowanie powiadomień w menu.
/// </summary>
public class NotificationMarkersController : MonoBehaviour 
{
    #region Serialized fields

    [SerializeField]
    private List<NotificationMarkerView> notificationViews;

    #endregion

    #region Private fields

    /// <summary>
    /// Prefs keys for the last promoted weapon name and the last seen offer ID list. The properties
    /// below compare against them, so the same promotion or offer set is reported only once, even
    /// across sessions.
    /// </summary>
    private string lastWeaponPromoKey = "LastWeaponPromotionKey";

    private string lastSeenOffersKey = "lastSeenOfferKey";

    #endregion

    #region Static fields
    public static Dictionary<NotificationType, NotificationMarkerView> notificationTypes;

    public static NotificationMarkersController Instance;
    #endregion

    #region Public properties
    private string LastWeaponPromo
    {
        get
        {
            return ObscuredPrefs.GetString(lastWeaponPromoKey, string.Empty);
        }
        set
        {
            ObscuredPrefs.SetString(lastWeaponPromoKey, value);
        }
    }

    private string LastSeenOffers
    {
        get
        {
            return ObscuredPrefs.GetString(lastSeenOffersKey, string.Empty);
        }
        set
        {
            ObscuredPrefs.SetString(lastSeenOffersKey, value);
        }
    }
    #endregion

    /// <summary>
    /// Every view is initialized, including a duplicate type, but only the first view of a type
    /// goes into the dictionary that lookups use.
    /// </summary>
    void Awake()
    {
        Instance = this;
        notificationTypes = new Dictionary<NotificationType, NotificationMarkerView>();

        foreach (var notificationView in notificationViews)
        {
            notificationView.Initialize();
            if (!notificationTypes.ContainsKey(notificationView.NotificationType))
            {
                notificationTypes.Add(notificationView.NotificationType, notificationView);
            }
            else
            {
                DDebug.LogError("There is two notification markers of type: " + notificationView.NotificationType);
            }
        }

        RegisterEvents();
    }

    /// <summary>
    /// Each loop pass checks six types 0.1 s apart, so any one type is rechecked roughly every 0.6
    /// s. The NewSpecops check does nothing; that marker is driven by the spec-op event instead.
    /// </summary>
    IEnumerator Start()
    {
        CheckNotifications(NotificationType.ArsenalPromotion);
        CheckNotifications(NotificationType.ProfileMenuButton);

        while (true)
        {
            CheckNotifications(NotificationType.DailyCrateFreeBonus);
            yield return new WaitForSeconds(0.1f);

            CheckNotifications(NotificationType.ChallangeWeaponTrial);
            yield return new WaitForSeconds(0.1f);

            CheckNotifications(NotificationType.OffersMenuButton);
            yield return new WaitForSeconds(0.1f);

            CheckNotifications(NotificationType.StarBonus);
            yield return new WaitForSeconds(0.1f);

            CheckNotifications(NotificationType.DailyTasks);
            yield return new WaitForSeconds(0.1f);

            CheckNotifications(NotificationType.NewSpecops);
            yield return new WaitForSeconds(0.1f);
        }
    }

    void OnDestroy()
    {
        foreach (var notificationView in notificationViews)
        {
            notificationView.OnDestroy();
        }

        UnregisterEvents();
    }

    /// <summary>
    /// Metoda odpytująca na temat aktywności notyfikacji danego typu.
    /// </summary>
    public void CheckNotifications(NotificationType type)
    {
        // Indexing notificationTypes throws if no view of that type was registered.
        switch (type)
        {
            case NotificationType.DailyCrateFreeBonus:
                if (DailyRewardController.CheckDaily())
                {
                    Notify(type);
                }
                else if(notificationTypes[type].Active)
                {
                    // Dispatching the view's EventKey reaches its Deactivate through the Evt
                    // registration made in Initialize.
                    Evt.Dispatch(GetNotificationDeavtivationEventName(type));
                }
                break;

            case NotificationType.ArsenalPromotion:
                if (WeaponArsenalPromoManager.IsAnyPromo())
                {
                    WeaponItem item = WeaponArsenalPromoManager.GetPromoWeapon();
                    // Notifies only when the promoted weapon differs from the stored name, so an
                    // unchanged promotion stays quiet after its first report.
                    if (item != null && LastWeaponPromo != item.gearName)
                    {
                        LastWeaponPromo = item.gearName;
                        Notify(type);
                    }
                }
                else
                {
                    Evt.Dispatch(GetNotificationDeavtivationEventName(type));
                }
                break;

            case NotificationType.ProfileMenuButton:
                // The count arrives through a callback, so the view is updated whenever
                // AchievementManager invokes it, not necessarily before this method returns.
                AchievementManager.GetAchievementsToClaimCount(this, count => SetActiveCount(type, count));
                break;

            case NotificationType.DailyTasks:
                SetActiveCount(type, DailyTaskManager.Instance.TasksToClaim);
                break;

            case NotificationType.ChallangeWeaponTrial:
                if (WeaponTrialMissionTimer.TimeUntilNextMission <= 0)
                {
                    Notify(type);
                }
                break;

            case NotificationType.StarBonus:
                if (StarBonusManager.IsBoxOpenDetected())
                {
                    Notify(type);
                }
                break;

            case NotificationType.OffersMenuButton:
                // Builds an ID list with a trailing comma, for example offers 5 and 7 give "5,7,".
                // The count is reset to the number of offers only when this string differs from
                // the stored one.
                var curOffersID = string.Empty;
                var currentOffers = PeriodicalPromotions.GetCurrPromos();
                foreach (var offer in currentOffers)
                {
                    curOffersID += offer.ID;
                    curOffersID += ",";
                }
                if (curOffersID != LastSeenOffers)
                {
                    LastSeenOffers = curOffersID;
                    SetActiveCount(type, currentOffers.Count);
                }
                break;

            case NotificationType.NewSpecops:
                break;

            // Any type without a case above, including All, ends up here.
            default:
                throw new ArgumentOutOfRangeException("type", type, null);

        }
    }

    /// <summary>
    /// Logs and does nothing if Awake has not run yet or no view of that type exists.
    /// </summary>
    private static void SetActiveCount(NotificationType notificationType, int count)
    {
        if (Instance)
        {
            NotificationMarkerView view;
            notificationTypes.TryGetValue(notificationType, out view);

            if (view != null)
            {
                view.SetActiveCount(count);
                UpdateParentViews(notificationType);
            }
            else
            {
                DDebug.LogError("View with notificitaion type of: " + notificationType + " not found");
            }
        }
        else
        {
            DDebug.LogError("Do not use this method before Awake! Instance of NotificationMarkersController does not exist. (" + notificationType + ")");
        }
    }

    /// <summary>
    /// Passing active as false routes to Deactivate, which uses up the view's count before clearing
    /// its flag.
    /// </summary>
    private static void Notify(NotificationType notificationType, bool active = true)
    {
        if (Instance)
        {
            NotificationMarkerView view;
            notificationTypes.TryGetValue(notificationType, out view);

            if (view != null)
            {
                if (active)
                {
                    view.Activate();
                }
                else
                {
                    view.Deactivate();
                }
                UpdateParentViews(notificationType);
            }
            else
            {
                DDebug.LogError("View with notificitaion type of: " + notificationType + " not found");
            }
        }
        else
        {
            DDebug.LogError("Do not use this method before Awake! Instance of NotificationMarkersController does not exist. (" + notificationType + ")");
        }
    }

    /// <summary>
    /// Needs the dictionary built in Awake; before that, or for an unregistered type, this throws.
    /// </summary>
    public static string GetNotificationDeavtivationEventName(NotificationType notificationType)
    {
        return notificationTypes[notificationType].EventKey;
    }

    /// <summary>
    /// Only views whose direct children include this type are refreshed. Each refreshed view's
    /// UpdateView calls back here with its own type, so the update climbs level by level.
    /// </summary>
    public static void UpdateParentViews(NotificationType notificationType)
    {
        if (!Instance)
        {
            return;
        }

        foreach (var view in Instance.notificationViews)
        {
            if (view.HasChildOfType(notificationType)) // jeśli dziecko zmieniło status, to zmienia status również rodzic.
            {
                view.UpdateView();
            }
        }
    }

    private void RegisterEvents()
    {
        Evt<bool>.Register("ChallengeMissionSetSlot.specOpNotificationLabelChange", OnNewSpecOpNotificationLabelChange);
    }

    private void UnregisterEvents()
    {
        Evt<bool>.Unregister("ChallengeMissionSetSlot.specOpNotificationLabelChange", OnNewSpecOpNotificationLabelChange);
    }

    private void OnNewSpecOpNotificationLabelChange(bool visible)
    {
        Notify(NotificationType.NewSpecops, visible);
    }
}
