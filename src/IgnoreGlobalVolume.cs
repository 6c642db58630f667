/*
 * Makes the attached AudioSource ignore the listener volume at start, then removes only this
 * component.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class IgnoreGlobalVolume : MonoBehaviour
{
	void Start(){
		GetComponent<AudioSource>().ignoreListenerVolume = true;
		Destroy(this);
	}
}
