/*
 * Shows the sniper tutorial animator when the ShowSniperTutorial event fires, and hides it once
 * ZoomFactor passes 0.1. Start deactivates the animator's object, and Show reactivates it.
 */
using UnityEngine;

//this class manages tutorial about zooming (normally, and in sniper mode)
public class ZoomTutorial : MonoBehaviour
{
    public Animator animator;

    int showAnimHash;
    bool showing;

    void Start()
    {
        showAnimHash = Animator.StringToHash("Show");
        EvtBase<EvtDelegate>.Register("ShowSniperTutorial", Show);
        showing = false;
        animator.gameObject.SetActive(false);
    }

    void Update()
    {
        if (showing && CameraZoomController.ZoomFactor > 0.1f)
        {
            Hide();
        }
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister("ShowSniperTutorial", Show);
    }


    void Show()
    {
        animator.gameObject.SetActive(true);
        animator.SetBool(showAnimHash, true);
        showing = true;
    }


    void Hide()
    {
        animator.SetBool(showAnimHash, false);
        // Only the bool is cleared; the object stays active.
        showing = false;
    }
}
