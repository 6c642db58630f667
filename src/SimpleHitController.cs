using UnityEngine;

/// <summary>
/// The visible reaction of an enemy to a bullet: an impact effect at the hit point, a stronger one
/// for a critical hit (a headshot), removed after its lifetime. A disabled controller (a kamikaze
/// that already blew up) reacts to nothing.
/// </summary>
public class SimpleHitController : MonoBehaviour
{
    public GameObject hitEffect;
    public GameObject criticalHitEffect;
    public float effectLifetime = 2f;

    public void GetHit(Vector3 hitPosition)
    {
        SpawnEffect(hitEffect, hitPosition);
    }

    public void GetCriticalHit(Vector3 hitPosition)
    {
        SpawnEffect(criticalHitEffect != null ? criticalHitEffect : hitEffect, hitPosition);
    }

    private void SpawnEffect(GameObject effectPrefab, Vector3 hitPosition)
    {
        if (!enabled || effectPrefab == null)
        {
            return;
        }
        // Faces back along the line from the body to the hit point, so the spray leaves the wound.
        Vector3 outward = hitPosition - transform.position;
        Quaternion rotation = outward != Vector3.zero ? Quaternion.LookRotation(outward) : Quaternion.identity;
        GameObject effect = Instantiate(effectPrefab, hitPosition, rotation);
        Destroy(effect, effectLifetime);
    }
}
