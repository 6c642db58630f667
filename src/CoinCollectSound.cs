/*
 * Plays a pickup clip that steps up the array while pickups come under three seconds apart, and
 * restarts at the first clip after a longer gap; the index and time are static, so all instances
 * share one streak.
 */
using UnityEngine;
using UnityHelpers;


public class CoinCollectSound : MonoBehaviour {
	public AudioClip[] coinCollectSound;

	private static float maxCollectDelay = 3.0f;
	static int lastCollectIndex = 0;

	static float lastCollectTime = 0.0f;

	AudioSource source;

	void Start() {

	}

	public void PlayCollectSound() {
		if(coinCollectSound.Length <= 0) {
			return;
		}

		source = gameObject.SafeComponent<AudioSource>();

		if(Time.time - lastCollectTime < maxCollectDelay) {
			lastCollectIndex++;
			
			if(lastCollectIndex >= coinCollectSound.Length) {
				// Past the end, the index is pulled back, so with three clips a quick run plays 0,
				// 1, 2, 2, 2.
				source.PlayOneShot(coinCollectSound[--lastCollectIndex]);
			}
			else
			{
				source.PlayOneShot(coinCollectSound[lastCollectIndex]);
			}
		} else {
			lastCollectIndex = 0;
			source.PlayOneShot(coinCollectSound[0]);
		}

		lastCollectTime = Time.time;

	}
}
