/*
 * Plays the assigned audio source on request, doing nothing when none is set.
 */
using UnityEngine;

public class EnemyDecoration : MonoBehaviour
{
    public AudioSource audioSource;

    public void PlaySound()
    {
        if (audioSource != null)
        {
            audioSource.Play();
        }
    }
}
