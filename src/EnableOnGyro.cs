/*
 * Shows or hides every child by whether the controls type is gyro: children take enabledOnGyro
 * under gyro and its opposite otherwise. Start applies the current mode once. Each
 * controlsTypeChanged event reapplies it only if the mode has actually changed.
 */
using UnityEngine;

public class EnableOnGyro : MonoBehaviour {

	bool lastIsGyro;

	public bool disableOnly = false;

	public bool enabledOnGyro = true;

	void Start ()
	{
		lastIsGyro = (UserPreferences.currentControlsType == ControlsType.GYRO);
		UpdateObject(true);
		EvtBase<EvtDelegate>.Register("controlsTypeChanged", UpdateObjectOnEvent);
	}

	void OnDestroy () {
		EvtBase<EvtDelegate>.Unregister("controlsTypeChanged", UpdateObjectOnEvent);
	}

	void UpdateObjectOnEvent()
	{
		UpdateObject(false);
	}

	void UpdateObject(bool force = false) {
		// lastIsGyro is a toggled copy of the mode, so a non-forced update flips it only when it
		// differs from the current mode. For example, with enabledOnGyro true, a switch to gyro
		// activates the children.
		if (force || lastIsGyro != (UserPreferences.currentControlsType == ControlsType.GYRO))
		{
			if (!force)
			{
				lastIsGyro = !lastIsGyro;
			}
			if (lastIsGyro)
			{
				foreach(Transform child in transform)
				{
					child.gameObject.SetActive (enabledOnGyro);
				}
			}
			else
			{
				foreach(Transform child in transform)
				{
					child.gameObject.SetActive(!enabledOnGyro);
				}
			}
		}
	}
}
