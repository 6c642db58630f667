/*
 * Writes a test log line when this object receives OnClick.
 */
using UnityEngine;

public class NGUIEventTest : MonoBehaviour {

	void OnClick () {
		DDebug.Log("Test on click");
	}
}
