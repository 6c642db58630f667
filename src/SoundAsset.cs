/*
 * Pairs an audio clip with a playback volume that defaults to full.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundAsset : ScriptableObject
{
	[SerializeField]
	public AudioClip clip;

	[SerializeField]
	public float volume = 1f;
}
