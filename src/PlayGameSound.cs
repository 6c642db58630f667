/*
 * Keeps this object alive across scene loads, plays its AudioSource once, then destroys it when
 * playback stops, checked each frame, on a scene load, or by a timer.
 */
using UnityEngine;

public class PlayGameSound : MonoBehaviour {

    private bool soundPlayed;

    private void Awake() {
        DontDestroyOnLoad(gameObject);
    }

    public void PlaySound(string s) {
        GetComponent<AudioSource>().Play();
        soundPlayed = true;
        // Backup timer set 0.1 seconds past the clip length, in case the isPlaying checks have not
        // already destroyed the object.
        Destroy(gameObject, GetComponent<AudioSource>().clip.length + 0.1f);
    }

    private void OnLevelWasLoaded(int level) {
        if (soundPlayed && !GetComponent<AudioSource>().isPlaying) {
            Destroy(gameObject);
        }
    }

    void Update() {
        if (soundPlayed && !GetComponent<AudioSource>().isPlaying) {
            Destroy(gameObject);
        }
    }
    void OnDestroy() {
    }

}
