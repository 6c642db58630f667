/*
 * Plays an AudioSource, taken from the same object when none is assigned. Playback happens either
 * after a delay from Start or immediately when PlayOnAnimEvent is called.
 */
using UnityEngine;
using System.Collections;

public class AudioDelay : MonoBehaviour 
{
	[SerializeField] private AudioSource audioSource;
	[SerializeField] private float delay = 0.1f;
	[SerializeField] private bool playOnStart = true;

	private void Awake()
	{
		if (audioSource == null)
		{
			audioSource = GetComponent<AudioSource>();
		}

		if(audioSource != null)
		{
			// playOnAwake is cleared so that this component controls when the clip starts.
			audioSource.playOnAwake = false;
		}
	}

	private IEnumerator Start () 
	{
		if(playOnStart)
		{
			yield return new WaitForSeconds (delay);
		
			if(audioSource != null)
			{
				audioSource.Play();
			}
		}
	}

	public void PlayOnAnimEvent()
	{
		if(audioSource != null)
		{
			audioSource.Play();
		}
	}
}
