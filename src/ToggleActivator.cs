/*
 * Sets target active to match the toggle's value, and Start applies the toggle's state once at
 * startup.
 */
using UnityEngine;

public class ToggleActivator : MonoBehaviour
{
	public UIToggle toggle;
	public GameObject target;

	public void OnToggle ()
	{
		NGUITools.SetActive (target, toggle.value);
	}

	protected void Start ()
	{
		OnToggle ();
	}
}
