/*
 * A single toggle button that flips the player's control scheme between gyro and swipe, stored in
 * UserPreferences.currentControlsType. SetGyro and SetSwipe show the objects for the chosen
 * scheme, hide those for the other, and both end in UpdateToggle. UpdateToggle syncs the Toggle
 * state and dims and disables gyro-only controls when the camera behaviour is not a gyro one.
 * Awake and OnEnable reapply the stored scheme, and OnClick switches to the opposite one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class ControlsSwitchButton : MonoBehaviour 
{
    public List<GameObject> gyroSpecificObjects = new List<GameObject>();
    public List<GameObject> swipeSpecificObjects = new List<GameObject>();
    public List<UIWidget> fadeOnTutorial = new List<UIWidget>();
    public List<BoxCollider> disableOnTutorial = new List<BoxCollider>();
    public List<UIWidget> fadeOnGyroUnavailable = new List<UIWidget>();
    public List<BoxCollider> disableOnGyroUnavailable = new List<BoxCollider>();

	// Use this for initialization
	void Awake () 
    {
        // The setter already ends in UpdateToggle, so the call below runs it a second time.
        if (!IsSwipe())
        {
            SetGyro();
        }
        else
        {
            SetSwipe();
        }

        UpdateToggle();
	}
	
    void OnEnable()
    {
        if (!IsSwipe())
        {
            SetGyro();
        }
        else
        {
            SetSwipe();
        }
    }

    void OnClick()
    {
        // A click always selects the scheme opposite to the current one.
        if (IsSwipe())
        {
            SetGyro();
        }
        else
        {
            SetSwipe();
        }

        UpdateToggle();
    }

    void UpdateToggle()
    {
        // The toggle reads on for gyro and off for swipe.
        GetComponent<Toggle>().On = !IsSwipe();

        // The camera behaviour is detected on first use if still unset, so the gyro check below
        // works on a real value.
        if (CameraController._cameraBehavior == CameraBehavior.NotSet)
        {
            CameraController.DetectBehavior();
        }
        // Without an iOS or Android gyro behaviour, the listed widgets drop to half alpha and the
        // listed colliders are disabled; nothing in this class turns them back on.
        if (CameraController._cameraBehavior != CameraBehavior.IOSGyro && CameraController._cameraBehavior != CameraBehavior.AndroidGyro)
        {
            foreach(UIWidget widget in fadeOnGyroUnavailable)
            {
                widget.alpha = .5f;
            }
            foreach(BoxCollider collider in disableOnGyroUnavailable)
            {
                collider.enabled = false;
            }
        }
    }

    void SetSwipe()
    {
        DDebug.Log("Set swipe",LogTags.defaultTag);
        UserPreferences.currentControlsType = ControlsType.SWIPE;

        foreach (GameObject obj in gyroSpecificObjects)
        {
            // Objects carrying a UIPanel are hidden by disabling the panel instead of deactivating
            // the GameObject, so the object itself stays active.
            var panel = obj.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.enabled = false;
            }
            else
            {
                obj.SetActive(false);
            }
        }

        foreach (GameObject obj in swipeSpecificObjects)
        {
            var panel = obj.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.enabled = true;
            }
            else
            {
                obj.SetActive(true);
            }
        }
        UpdateToggle();
    }

    void SetGyro()
    {
        DDebug.Log("Set gyro", LogTags.defaultTag);
        UserPreferences.currentControlsType = ControlsType.GYRO;
        foreach (GameObject obj in swipeSpecificObjects)
        {
            var panel = obj.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.enabled = false;
            }
            else
            {
                obj.SetActive(false);
            }
        }

        foreach (GameObject obj in gyroSpecificObjects)
        {
            var panel = obj.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.enabled = true;
            }
            else
            {
                obj.SetActive(true);
            }
        }
        UpdateToggle();
    }

    bool IsSwipe()
    {
        DDebug.Log("Is swipe " + (UserPreferences.currentControlsType == ControlsType.SWIPE), LogTags.defaultTag);
        return UserPreferences.currentControlsType == ControlsType.SWIPE;
    }
}
