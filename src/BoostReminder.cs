/*
 * Plays a reminder animation that points the player at a boost button, driven by event names set
 * in the inspector. Showing the reminder can apply bullet time, block input except for one object
 * and move a highlight animation onto a target widget; hiding undoes each of these. The hide event
 * is listened to only while the reminder is showing. The hide flag links ShowAndHideReminder to
 * OnAnimationFinished, which then closes the reminder.
 */
using UnityEngine;

public class BoostReminder : MonoBehaviour
{
    private Animator animator;
    private int ShowReminderAnimHash;

    public string showEventName;
    public string hideEventName;
    public string showAndHideEventName;
    public string cancelBulletTimeEvent;

    public BulletTimeItem bulletTime;

    [SerializeField]
    private UIWidget _ItemToBeHighlighted;
    [SerializeField]
    private UIWidget _HighlightingItem;
    [SerializeField]
    private GameObject _OnlyButtonUnblocked;

    private bool hide;
    private bool isShowing;
    

    public void DisableReminder()
    {
        // Events are unregistered first so that no further show event can reopen the reminder
        // after it is hidden.
        UnregisterEvents();
        if (isShowing)
        {
            HideReminder();
        }
    }

    // Use this for initialization
    void Awake()
    {
        animator = GetComponent<Animator>();
        // The parameter name is hashed once, so each SetBool call skips the string lookup.
        ShowReminderAnimHash = Animator.StringToHash("ShowReminder");
        hide = this.isShowing = false;

        RegisterEvents();
    }

    void OnDestroy()
    {
        UnregisterEvents();
    }

    private void RegisterEvents()
    {
        if (!string.IsNullOrEmpty(showEventName))
        {
            Evt.Register(showEventName, ShowReminder);
        }

        if (!string.IsNullOrEmpty(showAndHideEventName))
        {
            Evt.Register(showAndHideEventName, ShowAndHideReminder);
        }

        if (!string.IsNullOrEmpty(cancelBulletTimeEvent))
        {
            Evt.Register(cancelBulletTimeEvent, CancelSlowMotion);
        }
    }

    private void UnregisterEvents()
    {
        if (!string.IsNullOrEmpty(showEventName))
        {
            Evt.Unregister(showEventName, ShowReminder);
        }

        if (!string.IsNullOrEmpty(hideEventName))
        {
            Evt.Unregister(hideEventName, HideReminder);
        }
        
        if (!string.IsNullOrEmpty(showAndHideEventName))
        {
            Evt.Unregister(showAndHideEventName, ShowAndHideReminder);
        }

        if (!string.IsNullOrEmpty(cancelBulletTimeEvent))
        {
            Evt.Unregister(cancelBulletTimeEvent, CancelSlowMotion);
        }
    }

    private void ShowReminder()
    {
        // This listener is registered on each show and removed in HideReminder, so a hide event
        // acts only while the reminder is up.
        Evt.Register(hideEventName, HideReminder);
        isShowing = true;
        hide = false;
        if (animator != null)
        { animator.SetBool(ShowReminderAnimHash, true); }

        if (bulletTime != null)
        {
            UnityHelpers.MonoSingleton<PlayerManager>.instance.ApplyBulletTime(bulletTime);
        }

        if (_OnlyButtonUnblocked != null)
        {
            UnityHelpers.MonoSingleton<BlockingEverythingExcept>.instance.BlockExcept(_OnlyButtonUnblocked, null);
        }

        HihghlightBoost();
    }

    private void HideReminder()
    {
        Evt.Unregister(hideEventName, HideReminder);

        if (animator != null)
        { animator.SetBool(ShowReminderAnimHash, false); }

        // Slow motion is cancelled only when this reminder was showing, so a hide without a prior
        // show leaves PlayerManager untouched.
        if (isShowing)
        {
            UnityHelpers.MonoSingleton<PlayerManager>.instance.CancelSlowMotion();
        }

        if (_OnlyButtonUnblocked != null)
        {
            UnityHelpers.MonoSingleton<BlockingEverythingExcept>.instance.HideAll();
        }

        StopHighlightingBoost();
        
        isShowing = hide = false;
    }

    private void ShowAndHideReminder()
    {
        ShowReminder();
        // The flag is set after ShowReminder, which clears it, so the reminder closes on the next
        // OnAnimationFinished.
        hide = true;
    }

    void OnAnimationFinished()
    {
        if (hide)
        {
            HideReminder();
        }
    }

    private void CancelSlowMotion()
    {
        if (isShowing)
        {
            UnityHelpers.MonoSingleton<PlayerManager>.instance.CancelSlowMotion();
        }
    }

    void HihghlightBoost()
    {
        // The highlight needs both widgets; without them, only the rest of ShowReminder takes
        // effect.
        if (_HighlightingItem == null || _ItemToBeHighlighted == null) return;
        _HighlightingItem.gameObject.SetActive(true);

        var animObj = _HighlightingItem.GetComponent<Animation>();
        if (animObj == null) return;
        // set position
        _HighlightingItem.transform.position = _ItemToBeHighlighted.transform.position;
        if (animObj.Play())
        {

            // This cancels out the global time scale so the highlight plays at normal speed during
            // bullet time: at a timeScale of 0.25 the clip speed becomes 4.
            animObj[animObj.clip.name].speed = 1.0f / Time.timeScale;

        }
    }

    void StopHighlightingBoost()
    {
        if (_HighlightingItem != null)
        {
            var animObj = _HighlightingItem.GetComponent<Animation>();
            if (animObj != null)
            {
                animObj.Stop();
            }

            _HighlightingItem.gameObject.SetActive(false);
        }
    }
}
