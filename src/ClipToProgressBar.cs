/*
 * Shrinks a UIPanel's clip region horizontally to follow a progress bar's value, keeping its left
 * edge in place. The full width is read in Awake, and other code must call Refresh whenever the
 * bar changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClipToProgressBar : MonoBehaviour
{
    public UIProgressBar progressBar;

    UIPanel panel;

    Vector2 startingSize;

    void Awake()
    {
        panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            startingSize = panel.GetViewSize();
        }
        else
        {
            DDebug.LogError("Get component did not found UIPanel, check if UIPanel is added to " + gameObject.name + " in scene " + SceneManager.GetActiveScene().name, LogTags.defaultTag);
        }
    }

    public void Refresh()
    {
        if (progressBar != null)
        {
            if (panel != null)
            {
                // Below 5% the panel is hidden rather than clipped to a sliver.
                if (progressBar.value < 0.05f)
                {
                    panel.gameObject.SetActive(false);
                }
                else
                {
                    panel.gameObject.SetActive(true);
                    var region = panel.baseClipRegion;
                    // The width scales from the size read in Awake; a 200-wide region at value 0.5
                    // becomes 100 wide.
                    region.z = startingSize.x * progressBar.value;
                    panel.baseClipRegion = region;

                    var offset = panel.clipOffset;
                    // The offset shifts the centre by half the lost width: with width 200 and
                    // value 0.5, the offset is -50, so the region covers -100 to 0 instead of -100
                    // to 100.
                    offset.x = (region.z - startingSize.x) * 0.5f;
                    panel.clipOffset = offset;
                }
            }
            else
            {
                DDebug.LogError("Get component did not found UIPanel, check if UIPanel is added to " + gameObject.name + " in scene " + SceneManager.GetActiveScene().name, LogTags.defaultTag);
            }
        }
        else
        {
            DDebug.LogError("Progress bar is null, check if it is added in the inspector in gameObject " + gameObject.name + " in scene " + SceneManager.GetActiveScene().name, LogTags.defaultTag);
        }
    }
}
