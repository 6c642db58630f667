using UnityEngine;

/// <summary>
/// Plays the attached AudioSource whenever the event named by eventName fires, but only while the
/// object is active in the hierarchy.
/// </summary>
public class PlaySoundOnEvent : MonoBehaviour
{
    public string           eventName;
    private AudioSource     audioSource;

    // Called while instantiate
    // Register to event
    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        EvtBase< EvtDelegate >.Register( eventName, new EvtDelegate( SetTrigger ) );
    }

    // DeInitialization
    // Unregister event
    private void OnDestroy()
    {
        // Unregisters with the same event name and handler method that Start registered, so the
        // handler is not called after this object is destroyed.
        EvtBase< EvtDelegate >.Unregister( eventName, new EvtDelegate( SetTrigger ) );
    }

    // Plays the sound when the event fires
    private void SetTrigger()
    {
        if( gameObject.activeInHierarchy )
        {
            audioSource.Play();
        }
    }
}
