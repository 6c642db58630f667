/*
 * Drives the animator's "ShowReminder" bool from events, and shows only while the last UI map node
 * reported was "harbor". ShowAndHideReminder sets the hide flag, so OnAnimationFinished turns the
 * bool off again. A plain ShowReminder clears that flag and the reminder stays up. Leaving the
 * harbor node hides it.
 */
using UnityEngine;

public class EnergyReminder : MonoBehaviour
{
    private Animator animator;
    private int     ShowReminderAnimHash;
    private bool    hide;
    private string  currentUiNode;

    void Start()
    {
        animator                = GetComponent<Animator>();
        ShowReminderAnimHash    = Animator.StringToHash("ShowReminder");
        hide                    = false;

        EvtBase<EvtDelegate>   .Register ("ShowEnergyReminder"      , ShowReminder);
        EvtBase<EvtDelegate>   .Register ("HideEnergyReminder"      , HideReminder);
        EvtBase<EvtDelegate>   .Register ("ShowAndHideEnergyReminder", ShowAndHideReminder);
        EvtBase<EvtDelegate<string>>.Register("UIMapShowNode", OnUIMapShowNodeEvent);
    }
    
    void OnDestroy()
    {
        EvtBase<EvtDelegate>   .Unregister ("ShowEnergyReminder"      , ShowReminder);
        EvtBase<EvtDelegate>   .Unregister ("HideEnergyReminder"      , HideReminder);
        EvtBase<EvtDelegate>   .Unregister ("ShowAndHideEnergyReminder", ShowAndHideReminder);
        EvtBase<EvtDelegate<string>>.Unregister("UIMapShowNode", OnUIMapShowNodeEvent);
    }

    /// <summary>
    /// Null before any UIMapShowNode event arrives, so nothing shows until the harbor node is
    /// reported.
    /// </summary>
    bool CanBeShown { get { return currentUiNode == "harbor"; } }

    void OnUIMapShowNodeEvent(string node)
    {
        currentUiNode = node;
        if (!CanBeShown) HideReminder();
    }

    void ShowReminder()
    {
        if (CanBeShown && animator != null)
        {
            // Cleared so a plain show isn't turned off by OnAnimationFinished.
            hide = false;
            animator.SetBool(ShowReminderAnimHash, true);
        }
    }
    
    void HideReminder()
    {
        if (animator != null)
        {
            animator.SetBool(ShowReminderAnimHash, false);
        }
    }

    void ShowAndHideReminder()
    {
        if (CanBeShown && animator != null)
        {
            hide = true;
            animator.SetBool(ShowReminderAnimHash, true);
        }
    }

    void OnAnimationFinished()
    {
        // Only hides when the last show was ShowAndHideReminder.
        if (hide && animator != null)
        {
            animator.SetBool(ShowReminderAnimHash, false);
        }
    }
}
