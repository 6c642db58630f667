using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Shows and hides the in-game HUD for cutscenes, kill cams and the pause menu. Hiding turns off
/// the HUD root's children that were on and showing turns exactly those back on, so parts that
/// were already off stay off. During a kill cam the swipe controls can come back on their own, so
/// the player can steer while the rest of the HUD is still hidden.
/// </summary>
public class UIManager : MonoSingleton<UIManager>
{
    /// <summary>The HUD root; the GameHud in the scene when not set.</summary>
    public GameObject hudRoot;

    /// <summary>The swipe area; the SwipeAreaButton in the scene when not set.</summary>
    public GameObject swipeControls;

    private bool _hudEnabled = true;
    private readonly List<GameObject> _hiddenParts = new List<GameObject>();

    public static UIManager Instance
    {
        get { return instance; }
    }

    public bool IsHUDEnabled()
    {
        return _hudEnabled;
    }

    public void HideHUD()
    {
        if (!_hudEnabled)
        {
            return;
        }
        _hudEnabled = false;
        _hiddenParts.Clear();

        GameObject root = HudRoot;
        if (root == null)
        {
            return;
        }
        // Looked up while still active: the scene search does not see hidden objects.
        if (SwipeControls == null)
        {
            DDebug.Log("No swipe area in the HUD", LogTags.defaultTag);
        }
        foreach (Transform child in root.transform)
        {
            if (child.gameObject.activeSelf)
            {
                _hiddenParts.Add(child.gameObject);
                child.gameObject.SetActive(false);
            }
        }
    }

    public void ShowHUD()
    {
        if (_hudEnabled)
        {
            return;
        }
        _hudEnabled = true;
        foreach (GameObject part in _hiddenParts)
        {
            if (part != null)
            {
                part.SetActive(true);
            }
        }
        _hiddenParts.Clear();
    }

    /// <summary>Brings the swipe area back (swipe controls only) while the rest of the HUD stays hidden.</summary>
    public void ShowSwipeHUDControls()
    {
        if (UserPreferences.currentControlsType != ControlsType.SWIPE)
        {
            return;
        }
        GameObject swipe = SwipeControls;
        if (swipe == null)
        {
            return;
        }
        swipe.SetActive(true);

        // When the swipe area sits inside a hidden part of the HUD, that part is turned on too; it
        // stays in the hidden list, so ShowHUD leaves it on.
        GameObject root = HudRoot;
        Transform part = swipe.transform;
        while (root != null && part != null && part.parent != null && part.parent != root.transform)
        {
            part = part.parent;
        }
        if (root != null && part != null && part.parent == root.transform)
        {
            part.gameObject.SetActive(true);
        }
    }

    private GameObject HudRoot
    {
        get
        {
            if (hudRoot == null)
            {
                GameHud hud = FindObjectOfType<GameHud>();
                if (hud != null)
                {
                    hudRoot = hud.gameObject;
                }
            }
            return hudRoot;
        }
    }

    private GameObject SwipeControls
    {
        get
        {
            if (swipeControls == null)
            {
                SwipeAreaButton swipe = FindObjectOfType<SwipeAreaButton>();
                if (swipe != null)
                {
                    swipeControls = swipe.gameObject;
                }
            }
            return swipeControls;
        }
    }
}
