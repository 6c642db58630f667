using UnityEngine;

public class AudioListenerVolumeSetter : MonoBehaviour {

	public float volume;

	// Use this for initialization
	void Awake ()
	{
        // Sets the global listener volume, affecting all audio, whenever this object wakes.
        AudioListener.volume = volume;
	}
}
