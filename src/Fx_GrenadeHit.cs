using UnityEngine;

/// <summary>
/// What the player feels when an enemy grenade lands on them: the camera shakes as for a nearby
/// blast, a blast sound plays and a flash overlay shows for a moment.
/// </summary>
public class Fx_GrenadeHit : MonoBehaviour
{
    public AudioClip grenadeHitSound;
    public float grenadeHitVolume = 1f;
    public GameObject flashOverlay;
    public float flashDuration = 0.5f;

    private float _flashLeft;

    public void GrenadeHit()
    {
        CameraShaker shaker = GetComponent<CameraShaker>();
        if (shaker != null)
        {
            shaker.StartGrenadeShake(transform.position);
        }

        if (grenadeHitSound != null)
        {
            AudioSource source = GetComponent<AudioSource>();
            if (source != null)
            {
                source.PlayOneShot(grenadeHitSound, grenadeHitVolume);
            }
        }

        if (flashOverlay != null)
        {
            flashOverlay.SetActive(true);
            _flashLeft = flashDuration;
        }
    }

    private void Update()
    {
        if (_flashLeft <= 0f)
        {
            return;
        }
        _flashLeft -= Time.deltaTime;
        if (_flashLeft <= 0f && flashOverlay != null)
        {
            flashOverlay.SetActive(false);
        }
    }
}
