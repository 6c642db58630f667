/*
 * Logs at error level each time its GameObject is enabled or disabled, with the object name and
 * the game time.
 */
using UnityEngine;

public class DebugGO : MonoBehaviour
{
	private void OnEnable()
	{
		DDebug.LogError("DebugGO -> OnEnable: " + base.gameObject.name + " Time: " + Time.time, LogTags.defaultTag);
	}

	private void OnDisable()
	{
		DDebug.LogError("DebugGO -> OnDisable: " + base.gameObject.name + " Time: " + Time.time, LogTags.defaultTag);
	}
}
