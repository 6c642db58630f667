/*
 * Settings-screen radio pair for choosing gyro or swipe controls. Each off button's click switches
 * the stored scheme if it differs, refreshes gyro availability, reports the change to analytics
 * and updates which on and off buttons are shown. Choosing swipe enables the sensitivity group and
 * choosing gyro dims and disables it. When the device has no gyro camera behaviour, both gyro
 * buttons lose their box colliders and the sensitivity group is forced back on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class ControlsSwitcher : MonoBehaviour
{
	public GameObject gyroBtnOn;
	public GameObject swipeBtnOn;
    public GameObject gyroBtnOff;
    public GameObject swipeBtnOff;

    public GameObject sensivityGroup;

	RadioObjectsGroup radioGroup;

    public List<UIWidget> fadeOnGyroUnavailable = new List<UIWidget>();
	
	// Use this for initialization
	void Awake () 
	{
		// Only the off buttons get handlers: SetRadioButton shows the off button of the unselected
		// scheme, so clicking it selects that scheme.
		gyroBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			if (IsSwipe())
			{
				SetGyro();
			}
			UpdateToggle();
			// Analytics is notified on every click, even when the clicked scheme was already
			// active.
			NotifyAnalytics();
			SetRadioButton();
		};

		swipeBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			if (!IsSwipe())
			{
				SetSwipe();
			}
			UpdateToggle();
			NotifyAnalytics();
			SetRadioButton();
		};


	}

	void Start () 
	{
	    // Start reapplies the stored scheme so the sensitivity group and the buttons match it on
	    // first display.
	    if (!IsSwipe())
	    {
	        SetGyro();
	    }
	    else
	    {
	        SetSwipe();
	    }	
	}

	void OnEnable()
    {
		SetRadioButton();
	}

    void UpdateToggle()
    {
        if (CameraController._cameraBehavior == CameraBehavior.NotSet)
        {
            CameraController.DetectBehavior();
        }
        // Without gyro support, the sensitivity group is re-enabled even in gyro mode, and
        // colliders on both gyro buttons are turned off so gyro cannot be picked.
        if (CameraController._cameraBehavior != CameraBehavior.IOSGyro && CameraController._cameraBehavior != CameraBehavior.AndroidGyro)
        {
            foreach(UIWidget widget in fadeOnGyroUnavailable)
            {
                widget.alpha = .2f;
            }
			SetRadioButton();
			SetSensitivityGroupEnabled(true);
			List<BoxCollider> collidersGyro = gyroBtnOn.GetComponentSOnSelfOrInChilds<BoxCollider>();
			foreach (BoxCollider collider in collidersGyro)
			{
				collider.enabled = false;
			}
			List<BoxCollider> collidersGyroOff = gyroBtnOff.GetComponentSOnSelfOrInChilds<BoxCollider>();
			foreach (BoxCollider collider in collidersGyroOff)
			{
				collider.enabled = false;
			}
        }
    }

	void NotifyAnalytics() {
		Evt<string,string>.Dispatch("GameAnalytics.GameSettingsChange", "gameControls", "user_change");
	}

    void SetSwipe()
    {
        UserPreferences.currentControlsType = ControlsType.SWIPE;
		SetSensitivityGroupEnabled(true);
        UpdateToggle();
		SetRadioButton();
    }

    void SetGyro()
    {
        UserPreferences.currentControlsType = ControlsType.GYRO;
		SetSensitivityGroupEnabled(false);
        UpdateToggle();
		SetRadioButton();
    }

    bool IsSwipe()
    {
        return UserPreferences.currentControlsType == ControlsType.SWIPE;
    }
	
	void SetSensitivityGroupEnabled(bool value) {
		if (sensivityGroup == null) {
			return;
		}
		UIWidget widget = sensivityGroup.GetComponent<UIWidget>();
		if (widget) {
			// A disabled group is shown at 0.1 alpha, and its colliders follow the same flag.
			widget.alpha = value ? 1.0f : 0.1f;
		}

		List<BoxCollider> colliders = sensivityGroup.GetComponentSOnSelfOrInChilds<BoxCollider>();
		for (int i = 0, max = colliders.Count; i < max; i++) {
			colliders[i].enabled = value;
		}
	}

	void SetRadioButton() {
		// Does nothing unless all four buttons are assigned; with swipe selected, the swipe on
		// button and the gyro off button are the visible pair.
		if (swipeBtnOn && swipeBtnOff && gyroBtnOn && gyroBtnOff) {
			if (IsSwipe()) {
				swipeBtnOn.SetActive(true);
				swipeBtnOff.SetActive(false);
				gyroBtnOn.SetActive(false);
				gyroBtnOff.SetActive(true);
			} else {
				swipeBtnOn.SetActive(false);
				swipeBtnOff.SetActive(true);
				gyroBtnOn.SetActive(true);
				gyroBtnOff.SetActive(false);
			}
			return;
		}
	}
}
