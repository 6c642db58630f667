/*
 * Holds dog death sounds and returns a random one; death needs at least one entry.
 */
using System;
using UnityEngine;

[Serializable]
public class DogSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] death;

	public SoundAsset getDeathSound()
	{
		return death[UnityEngine.Random.Range(0, death.Length)];
	}
}
