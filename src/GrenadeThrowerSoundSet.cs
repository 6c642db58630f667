/*
 * Holds launch and throw sounds for grenade throwers and returns random picks; bazooka launches
 * always return a sound.
 */
using System;
using UnityEngine;

[Serializable]
public class GrenadeThrowerSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] bazookaLaunch;

	[SerializeField]
	public SoundAsset[] grenadeThrow;

	[SerializeField]
	public float grenadeSoundChance = 0.7f;

	public SoundAsset getGrenadeThrowSound()
	{
		// With the default 0.7, about seven throws in ten get a sound; the rest return null for
		// silence.
		if (UnityEngine.Random.Range(0f, 1f) <= grenadeSoundChance)
		{
			return grenadeThrow[UnityEngine.Random.Range(0, grenadeThrow.Length)];
		}
		return null;
	}

	public SoundAsset getBazookaLaunchSound()
	{
		return bazookaLaunch[UnityEngine.Random.Range(0, bazookaLaunch.Length)];
	}
}
