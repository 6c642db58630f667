/*
 * On click, deactivates the object named GyroscopeEnabled and calls ForceCompass on the
 * CameraController of the object named Camera - Main.
 */
using UnityEngine;

public class GyroscopeEnabledButton : MonoBehaviour
{
	private void OnClick()
	{
		GameObject gyroscopeEnabled = GameObject.Find("GyroscopeEnabled");
		gyroscopeEnabled.SetActive(false);
		CameraController cameraController = GameObject.Find("Camera - Main").GetComponent<CameraController>();
		cameraController.ForceCompass();
	}
}
