/*
 * Each frame, compares the player pause flag with its value on the previous frame and switches the
 * target component only when the flag changes. This leaves other code free to enable or disable
 * the component between changes.
 */
using UnityEngine;

public class PauseComponent : MonoBehaviour
{

    public Component component;

    private bool wasPaused;


    void Update()
    {
        bool shouldBePaused = PlayerManager.instance.paused;

        if (shouldBePaused && !wasPaused)
        {
            SetComponentEnabled(false);
        }
        else if (!shouldBePaused && wasPaused)
        {
            SetComponentEnabled(true);
        }

        // Recording the flag is what makes the switch happen only on a change rather than on every
        // frame.
        wasPaused = shouldBePaused;
    }

    private void SetComponentEnabled(bool enabled)
    {
        // Animation is not a MonoBehaviour, so it needs its own branch. Components of any other
        // type are left unchanged.
        if (component != null)
        {
            // Here, check for specific components
            if (component is Animation)
            {
                (component as Animation).enabled = enabled;
            }
            // else a generic for MonoBehaviour
            else
                if (component is MonoBehaviour)
                {
                    (component as MonoBehaviour).enabled = enabled;
                }
        }
    }

}
