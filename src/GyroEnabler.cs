/*
 * At startup, enables the standard gyroscope and compass when the device model contains one of the
 * listed substrings; otherwise it calls OpenDiveController.InitSensors instead.
 */
using UnityEngine;
using UnityHelpers;

public class GyroEnabler : MonoBehaviour
{
	void Awake() {
		if(SystemInfo.deviceModel.Contains("KFAP")
			|| SystemInfo.deviceModel.Contains("KFTH")
			|| SystemInfo.deviceModel.Contains("KFJW")
			|| SystemInfo.deviceModel.Contains("KFTT")){ //We detected KindleFire Device
			Input.gyro.enabled = true;
			Input.compass.enabled = true;
			DDebug.Log("DETECTED KINDLE FIRE DEVICE, ENABLING NORMAL GYRO", LogTags.defaultTag);
		}else{
			OpenDiveController.InitSensors();
		}
	}
}
