/*
 * Holds hostage voice lines and returns a random line from the requested array.
 */
using System;
using UnityEngine;

[Serializable]
public class HostageSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] helpMe;

	[SerializeField]
	public SoundAsset[] thankYou;

	[SerializeField]
	public SoundAsset[] hostageExtraKillSound;

	public SoundAsset getHelpMeSound()
	{
		// Every getter here indexes its array directly, so each array needs at least one entry.
		return helpMe[UnityEngine.Random.Range(0, helpMe.Length)];
	}

	public SoundAsset getThankYouSound()
	{
		return thankYou[UnityEngine.Random.Range(0, thankYou.Length)];
	}

	public SoundAsset getHostageExtraKillSound()
	{
		return hostageExtraKillSound[UnityEngine.Random.Range(0, hostageExtraKillSound.Length)];
	}
}
