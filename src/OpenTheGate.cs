/*
 * Raises a gate once a named event fires. The handler is registered in Awake and unregistered in
 * OnDestroy. The collider stays disabled until the gate opens. Update then lifts the gate at speed
 * units per second, playing the audio, until it has risen distance above its starting height.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class OpenTheGate : MonoBehaviour
{
    public string eventName = "open";
    AudioSource audioSource;
    public float distance = 2.0f;
    float startPos;
    public float speed = 1.0f;
    bool open = false;
    Collider c;

    private void Awake()
    {
        RegisterEvents();
    }

    private void RegisterEvents()
    {
        EvtBase<EvtDelegate>.Register(eventName, OpenGate);
    }

    private void UnregisterEvents()
    {
        EvtBase<EvtDelegate>.Unregister(eventName, OpenGate);
    }

    void Start()
    {
        c = GetComponent<Collider>();
        // The collider is off until OpenGate turns it on.
        c.enabled = false;
        audioSource = GetComponent<AudioSource>();
        startPos = transform.position.y;
    }

    void OpenGate()
    {
        c.enabled = true;
        open = true;
    }

    void OnDestroy()
    {
        UnregisterEvents();
    }

    void Update()
    {
        if (open)
        {
            transform.position = transform.position + Vector3.up * Time.deltaTime * speed;
            if (audioSource.isPlaying == false)
            {
                audioSource.Play();
            }
            // With start 0, distance 2 and speed 1, the gate stops after about 2 seconds. It can
            // pass the target by up to one frame's step.
            if (transform.position.y >= startPos + distance)
            {
                open = false;
            }
        }
    }
}
