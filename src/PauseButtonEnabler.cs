/*
 * Dispatches the events that unlock or lock the game HUD.
 */
using UnityEngine;

public class PauseButtonEnabler : MonoBehaviour
{
    void Enable()
    {
        Evt.Dispatch("UnlockGameHUD");
    }

    void Disable()
    {
        Evt.Dispatch("LockGameHUD");
    }
}
