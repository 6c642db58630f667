/*
 * While its toggle is on, copies a preset sensitivity onto the target's CameraController; OnEnable
 * applies the toggle's current state.
 */
using UnityEngine;

public class SelectSensitivity : MonoBehaviour {
	public GameObject target;
	public float sensitivity = 1f;

	void OnEnable()
	{
		UIToggle toggle = GetComponent<UIToggle>();
		if (toggle != null)
			OnActivate(toggle.value);
	}
	void OnActivate(bool isActive)
	{
		if (isActive && target) 
		target.GetComponent<CameraController>().sensitivity = sensitivity;
	}
}
