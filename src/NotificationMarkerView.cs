/*
 * Shows a notification marker whose counter adds up its own active flag, its explicit count, the
 * counts of its nested child markers and any summed mirrors. The marker hides by alpha when that
 * total is zero. Initialize must run first: it caches the widget, builds the deactivation event
 * key and registers the event handlers that OnDestroy later removes. Each refresh pushes the total
 * to the mirrors and asks NotificationMarkersController to refresh every marker that lists this
 * type as a child, so changes climb the hierarchy.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Klasa odpowiadająca za wygenerowanie symbolu informującego o wydarzeniu w podmenu. 
/// Klasa stworzonana na wzór MenuNotificationMarker by móc odpytywać o notyfikacje w innych miejscach poza main menu.
/// </summary>
public class NotificationMarkerView : MonoBehaviour 
{
    #region Serialized fields

    [SerializeField]
    private UILabel counterLabel;

    [SerializeField]
    private NotificationMarkerView[] children;

    [SerializeField]
    private NotificationType notificationType;

    [SerializeField]
    private bool keepActiveInPrefs;

    [SerializeField]
    private MarkerMirror[] mirrors;

    [SerializeField]
    private MarkerMirror[] summedMirrors;

    #endregion

    public struct Events
    {
        public const string MAKE_VISIBLE = "NotificationMarkerView.ACTIVATE_ALL";
    }

    private const string KEY_PREFIX = "notificationMarkers.";

    private const string EVENT_KEY_DEACTIVATION_SUFIX = ".deactivate";

    private const string PREFS_KEY_ACTIVE = ".active";

    #region Private fields

    private UIWidget spriteWidget;

    private bool active;

    #endregion

    #region Public properties

    /// <summary>
    /// When keepActiveInPrefs is set, the flag is read from and written to ObscuredPrefs under
    /// "notificationMarkers.&lt;type&gt;.active", so it survives restarts; otherwise it lives only
    /// in the in-memory field.
    /// </summary>
    public bool Active
    {
        get
        {
            if (keepActiveInPrefs)
            {
                return ObscuredPrefs.GetBool(KEY_PREFIX + notificationType + PREFS_KEY_ACTIVE, false);
            }

            return active;
        }
        private set
        {
            if (keepActiveInPrefs)
            {
                ObscuredPrefs.SetBool(KEY_PREFIX + notificationType + PREFS_KEY_ACTIVE, value);
            }
            else
            {
                active = value;
            }
        }
    }

    public string EventKey { get; private set; }

    public string ActivePrefsKey { get; private set; }

    public int ActiveCount { get; private set; }

    public NotificationType NotificationType
    {
        get { return notificationType; }
    } 
    #endregion

    void OnEnable()
    {
        UpdateView();
    }

    /// <summary>
    /// Reacts to the MAKE_VISIBLE event for this marker's type or for All by toggling the whole
    /// GameObject, unlike Visible, which only changes alpha. The mirrors get the inverse flag.
    /// </summary>
    void OnMakeVisible(NotificationType type, bool value)
    {
        if (type == notificationType || type == NotificationType.All)
        {
            gameObject.SetActive(value);
            foreach (var markerMirror in mirrors)
            {
                markerMirror.MakeInvisible(!value);
            }
        }
    }

    public void OnDestroy()
    {
        Evt.Unregister(EventKey, Deactivate);
        Evt<NotificationType, bool>.Unregister(Events.MAKE_VISIBLE, OnMakeVisible);
    }

    /// <summary>
    /// The count is used up before the flag: with Active true and ActiveCount 2, two calls bring
    /// the count to 0 and only a third clears Active. OffersMenuButton drops its whole count in one
    /// call.
    /// </summary>
    public void Deactivate()
    {
        if (ActiveCount > 0)
        {
            ActiveCount--;
            if (notificationType == NotificationType.OffersMenuButton)
            {
                ActiveCount = 0;
            }
        }
        else
        {
            Active = false;
        }

        UpdateView();
        NotificationMarkersController.UpdateParentViews(notificationType);
    }

    public void UpdateView()
    {
        var value = 0;

        // Example: Active true, ActiveCount 2, children sum 1 and no summed mirrors gives a label
        // of "3". When hidden, value stays 0, so the mirrors are told 0.
        if (Active || GetActiveChildrenSum() > 0 || ActiveCount > 0 || summedMirrors.Sum(x => x.CurrentActiveCount) > 0)
        {
            Visible(true);
            if (Active)
            {
                value++;
            }

            value += ActiveCount;
            value += GetActiveChildrenSum();
            value += summedMirrors.Sum(x => x.CurrentActiveCount);
            if (counterLabel)
            {
                counterLabel.text = value.ToString();
            }
        }
        else
        { 
            Visible(false);
        }

        foreach (var markerMirror in mirrors)
        {
            markerMirror.UpdateMirror(value);
        }

        NotificationMarkersController.UpdateParentViews(notificationType);
    }

    /// <summary>
    /// Does nothing before Initialize has cached the widget, and the GameObject stays active either
    /// way.
    /// </summary>
    private void Visible(bool value)
    {
        if (spriteWidget)
        {
            spriteWidget.alpha = value ? 1f : 0f;
            spriteWidget.Invalidate(true);
        }
    }

    /// <summary>
    /// Called from the controller's Awake. EventKey must be set before registering, because
    /// Deactivate is bound to that exact key.
    /// </summary>
    public void Initialize()
    {
        spriteWidget = GetComponent<UIWidget>();
        EventKey = KEY_PREFIX + notificationType + EVENT_KEY_DEACTIVATION_SUFIX;
        ActivePrefsKey = KEY_PREFIX + notificationType + PREFS_KEY_ACTIVE;
        UpdateView();
        
        Evt<NotificationType, bool>.Register(Events.MAKE_VISIBLE, OnMakeVisible);
        Evt.Register(EventKey, Deactivate);
    }

    /// <summary>
    /// Aktywuje wskaźnik
    /// </summary>
    public void Activate()
    {
        if (!Active)
        {
            Active = true;
            UpdateView();
        }
    }

    public void SetActiveCount(int count)
    {
        if (count < 0)
        {
            DDebug.LogError("Count cannot be lower then zero");
            return;
        }

        ActiveCount = count;
        UpdateView();
    }

    public bool HasChildOfType(NotificationType type)
    {
        return children.Any(x => x.notificationType == type);
    }

    public bool HasMarker(NotificationMarkerView marker)
    {
        return children.Contains(marker);
    }

    /// <summary>
    /// Recursive total over the whole subtree: for each direct child, its own descendants' sum,
    /// plus its ActiveCount, plus 1 if it is Active.
    /// </summary>
    public int GetActiveChildrenSum()
    {
        var result = children.Sum(x => x.GetActiveChildrenSum());
        result += children.Sum(x => x.ActiveCount);
        return children != null ? children.Count(x => x.Active) + result : 0;
    }
}
