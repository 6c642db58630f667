/*
 * Exposes one static blocker object that popups can show or hide; it starts hidden, and Block and
 * Unblock do nothing while no instance exists.
 */
using UnityEngine;

public class PopupCanvasBlocker : MonoBehaviour
{
    public static PopupCanvasBlocker Instance;

    void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public static void Block()
    {
        if (Instance)
        {
            Instance.gameObject.SetActive(true);
        }
    }

    public static void Unblock()
    {
        if (Instance)
        {
            Instance.gameObject.SetActive(false);
        }
    }
}
