/*
 * Holds terrorist death and being-hit sounds and returns random picks.
 */
using System;
using UnityEngine;

[Serializable]
public class TerroristSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] death;

	[SerializeField]
	public SoundAsset[] beingHit;

	public SoundAsset getDeathSound()
	{
		return death[UnityEngine.Random.Range(0, death.Length)];
	}

	public SoundAsset getBeingHitSound()
	{
		// Being-hit lines are optional: an empty array yields null, while death must have entries.
		if (beingHit.Length == 0)
		{
			return null;
		}
		return beingHit[UnityEngine.Random.Range(0, beingHit.Length)];
	}
}
