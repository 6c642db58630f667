/*
 * Holds the player's voice lines and surface clips and hands out random picks. The surface-clip
 * getters return null when their array is missing or empty, while the SoundAsset getters index
 * their arrays directly and so need at least one entry. Several getters roll a chance first and
 * return null to mean no sound, and the kill taunt tries a world-specific line half of the time
 * before falling back to generic ones.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerSoundSet : ScriptableObject, IHitSounds
{
	[SerializeField]
	public SoundAsset[] death;

	[SerializeField]
	public SoundAsset[] beingHit;

	[SerializeField]
	public SoundAsset[] headshotTaunt;

	[SerializeField]
	public SoundAsset[] killTaunt;

	[SerializeField]
	public SoundAsset[] targetBoardTaunt;

	[SerializeField]
	public SoundAsset[] killTauntHarbor;

	[SerializeField]
	public SoundAsset[] killTauntMetro;

	[SerializeField]
	public SoundAsset[] killTauntDesert;

	[SerializeField]
	public SoundAsset[] healed;

	[SerializeField]
	public SoundAsset[] revive;

	[SerializeField]
	public SoundAsset[] levelStart;

	[SerializeField]
	public SoundAsset[] waveStart;

	[SerializeField]
	public AudioClip[] walkSounds;

	[SerializeField]
	public AudioClip[] climbSounds;

	[SerializeField]
	public AudioClip[] metalSounds;

	[SerializeField]
	public AudioClip[] woodSounds;

	[SerializeField]
	public AudioClip[] objectSounds;

	/// <summary>
	/// Chance values are compared with a float roll that includes both ends, so 1 always passes and
	/// 0 passes only on an exact zero roll.
	/// </summary>
	[SerializeField]
	public float beingHitSoundChance = 0.3f;

	[SerializeField]
	public float headshotTauntChance = 0.3f;

	[SerializeField]
	public float killTauntChance = 0.3f;

	private string lastNameKillTauntSound = string.Empty;

	private string lastNameHeadshotTauntSound = string.Empty;

	public AudioClip GetMetalSound()
	{
		// Null covers both an unassigned and an empty array, so callers must handle a missing
		// clip.
		return (metalSounds != null && metalSounds.Length > 0) ? metalSounds[UnityEngine.Random.Range(0, metalSounds.Length)] : null;
	}

	public AudioClip GetWoodSound()
	{
		return (woodSounds != null && woodSounds.Length > 0) ? woodSounds[UnityEngine.Random.Range(0, woodSounds.Length)] : null;
	}

	public AudioClip GetObjectSound()
	{
		return (objectSounds != null && objectSounds.Length > 0) ? objectSounds[UnityEngine.Random.Range(0, objectSounds.Length)] : null;
	}

	public SoundAsset getDeathSound()
	{
		return death[UnityEngine.Random.Range(0, death.Length)];
	}

	public SoundAsset getBeingHitSound()
	{
		// With the default 0.3, about three calls in ten return a line.
		if (UnityEngine.Random.Range(0f, 1f) <= beingHitSoundChance)
		{
			return beingHit[UnityEngine.Random.Range(0, beingHit.Length)];
		}
		return null;
	}

	public SoundAsset getHeadshotTauntSound()
	{
		if (UnityEngine.Random.Range(0f, 1f) <= headshotTauntChance)
		{
			SoundAsset soundAsset = headshotTaunt[UnityEngine.Random.Range(0, headshotTaunt.Length)];
			// A pick whose name matches lastNameHeadshotTauntSound is dropped to null rather than
			// redrawn, so a repeat means silence for that call.
			if (lastNameHeadshotTauntSound == soundAsset.name)
			{
				soundAsset = null;
			}
			return soundAsset;
		}
		return null;
	}

	public SoundAsset getTargetBoardTauntSound(bool alwaysPlay = false)
	{
		// alwaysPlay skips the chance roll; either way targetBoardTaunt needs at least one entry.
		return (UnityEngine.Random.Range(0f, 1f) <= killTauntChance || alwaysPlay) ? targetBoardTaunt[UnityEngine.Random.Range(0, targetBoardTaunt.Length)] : null;
	}

	public SoundAsset getKillTauntSound()
	{
		// Two rolls: killTauntChance decides whether to speak at all, then a 50/50 roll picks
		// between a world-specific and a generic line; with 0.3, about 15% of calls try a world
		// line and 15% go straight to killTaunt.
		if (UnityEngine.Random.Range(0f, 1f) <= killTauntChance)
		{
			if (UnityEngine.Random.Range(0f, 1f) <= 0.5)
			{
				SoundAsset soundAsset;
				if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.harbor)
				{
					soundAsset = killTauntHarbor[UnityEngine.Random.Range(0, killTauntHarbor.Length)];
					// If the world pick matches the last recorded name, a random generic line
					// replaces it, with no check on that second pick.
					if (IsChangingKillTauntSound(soundAsset.name))
					{
						soundAsset = killTaunt[UnityEngine.Random.Range(0, killTaunt.Length)];
					}
					return soundAsset;
				}
				if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.metro)
				{
					soundAsset = killTauntMetro[UnityEngine.Random.Range(0, killTauntMetro.Length)];
					if (IsChangingKillTauntSound(soundAsset.name))
					{
						soundAsset = killTaunt[UnityEngine.Random.Range(0, killTaunt.Length)];
					}
					return soundAsset;
				}
				if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.desert)
				{
					soundAsset = killTauntDesert[UnityEngine.Random.Range(0, killTauntDesert.Length)];
					if (IsChangingKillTauntSound(soundAsset.name))
					{
						soundAsset = killTaunt[UnityEngine.Random.Range(0, killTaunt.Length)];
					}
					return soundAsset;
				}
				// Worlds without their own taunt list fall back to the generic list.
				return killTaunt[UnityEngine.Random.Range(0, killTaunt.Length)];
			}
			return killTaunt[UnityEngine.Random.Range(0, killTaunt.Length)];
		}
		return null;
	}

	private bool IsChangingKillTauntSound(string soundName)
	{
		// True when soundName equals lastNameKillTauntSound, which makes the caller switch to a
		// generic line.
		return soundName == lastNameKillTauntSound;
	}

	public SoundAsset getHealedSound()
	{
		return healed[UnityEngine.Random.Range(0, healed.Length)];
	}

	public SoundAsset getReviveSound()
	{
		return revive[UnityEngine.Random.Range(0, revive.Length)];
	}

	public SoundAsset getLevelStartSound()
	{
		return levelStart[UnityEngine.Random.Range(0, levelStart.Length)];
	}

	public SoundAsset getWaveStartSound()
	{
		return waveStart[UnityEngine.Random.Range(0, waveStart.Length)];
	}
}
