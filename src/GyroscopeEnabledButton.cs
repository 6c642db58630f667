using UnityEngine;

public class GyroscopeEnabledButton : MonoBehaviour
{
	private void OnClick()
	{
		// Both Find calls require those exact object names in the scene; a missing object throws
		// here.
		GameObject gameObject = GameObject.Find("GyroscopeEnabled");
		gameObject.SetActive(false);
		CameraController component = GameObject.Find("Camera - Main").GetComponent<CameraController>();
		component.ForceCompass();
	}
}
