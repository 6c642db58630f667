/*
 * Asset grouping the audio clips a weapon plays when starting, stopping, shooting, reloading,
 * echoing and ricocheting, plus reload sound timing.
 */
using UnityEngine;

public class WeaponSoundsSet : ScriptableObject {
	public float reloadSoundDelay;
	public AudioClip[] startShootingSounds;
	public AudioClip[] stopShootingSounds;
	public AudioClip[] shootSounds;
	public AudioClip[] betweenShotsSounds;
	public AudioClip[] echoSounds;
	public AudioClip reloadSound;
	public AudioClip[] ricochetSound;
	public bool shootSoundIsSingle = true;
}
