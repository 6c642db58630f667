using UnityEngine;

/// <summary>
/// Screen blocker used in the menu -> 
/// matched with the blocker function of NGUI.
/// </summary>
public class MenuScreenBlocker : MonoBehaviour
{
    static GameObject blocker;

    /// <summary>
    /// Throws when no blocker was registered, unlike Block and Unblock, which check first.
    /// </summary>
    public static bool IsBlocked { get { return blocker.activeSelf; } }

    void Awake()
    {
        // A later Awake replaces the shared blocker; the object needs a child named Blocker.
        blocker = transform.Find("Blocker").gameObject;
    }

    public static void Block()
    {
        if (blocker)
        {
            blocker.SetActive(true);
        }
    }

    public static void Unblock()
    {
        if (blocker)
        {
            blocker.SetActive(false);
        }
    }
}
