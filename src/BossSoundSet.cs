/*
 * Holds a boss's intro and taunt sounds and returns a random pick from the matching array.
 */
using System;
using UnityEngine;

[Serializable]
public class BossSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] intro;

	[SerializeField]
	public SoundAsset[] taunt;

	[SerializeField]
	public float tauntChance = 0.3f;

	public SoundAsset getIntroSound()
	{
		return intro[UnityEngine.Random.Range(0, intro.Length)];
	}

	public SoundAsset getTauntSound()
	{
		// Float Random.Range includes both ends, so a tauntChance of 0.3 speaks about three calls
		// in ten; null means stay silent.
		if (UnityEngine.Random.Range(0f, 1f) <= tauntChance)
		{
			return taunt[UnityEngine.Random.Range(0, taunt.Length)];
		}
		return null;
	}
}
