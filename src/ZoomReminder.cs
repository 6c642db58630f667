/*
 * Toggles the animator's ShowReminder bool in response to three named events, registered in Start
 * and unregistered in OnDestroy. ShowAndHideReminder sets the hide flag so that the next
 * OnAnimationFinished call turns the bool back off. ShowReminder clears the flag, so a plain
 * reminder stays up until HideReminder.
 */
using UnityEngine;

//this class manages reminding about zooming (normally, and in sniper mode)
public class ZoomReminder : MonoBehaviour
{
    Animator animator;
    int ShowReminderAnimHash;

    bool  hide;

    void Start()
    {
        animator = GetComponent<Animator>();
        ShowReminderAnimHash = Animator.StringToHash("ShowReminder");
        hide = false;

        EvtBase<EvtDelegate>.Register("ShowZoomReminder", ShowReminder);
        EvtBase<EvtDelegate>.Register("HideZoomReminder", HideReminder);
        EvtBase<EvtDelegate>.Register("ShowAndHideZoomReminder", ShowAndHideReminder);
    }


    void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister("ShowZoomReminder", ShowReminder);
        EvtBase<EvtDelegate>.Unregister("HideZoomReminder", HideReminder);
        EvtBase<EvtDelegate>.Unregister("ShowAndHideZoomReminder", ShowAndHideReminder);
    }


    void ShowReminder()
    {
        if (animator != null)
        {
            hide = false;
            animator.SetBool(ShowReminderAnimHash, true);
        }
    }


    /// <summary>
    /// Leaves the hide flag as it is.
    /// </summary>
    void HideReminder()
    {
        if (animator != null)
        {
            animator.SetBool(ShowReminderAnimHash, false); 
        }
    }


    void ShowAndHideReminder()
    {
        if (animator != null)
        {
            hide = true;
            animator.SetBool(ShowReminderAnimHash, true);
        }
    }


    void OnAnimationFinished()
    {
        // Only the show-and-hide path sets hide, so a plain show survives the end of the
        // animation.
        if (hide && animator != null)
        {
            animator.SetBool(ShowReminderAnimHash, false);
        }
    }
}
