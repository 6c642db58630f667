/*
 * Spawns a currency particle effect at a given transform, limits its particle count to the
 * requested amount, plays it, and destroys the spawned object one second after the system's
 * duration ends.
 */
using System.Collections;
using UnityEngine;

public class CurrencyParticles : MonoBehaviour
{
    [SerializeField]
    ParticleSystem currencyParticleSystem;
    
    public static void SpawnCurrencyParticles(GameObject toSpawn, int amount, Transform spawn)
    {
        // The spawned prefab must carry CurrencyParticles on its root, since the component is
        // fetched from it directly.
        GameObject prefab = Instantiate(toSpawn, spawn.position, Quaternion.identity) as GameObject;
        var s = prefab.GetComponent<CurrencyParticles>();
        s.SetParticles(amount);
    }

    public void SetParticles(int count)
    {
        // maxParticles caps how many particles can be alive at once, so the amount limits how many
        // coins are visible.
        currencyParticleSystem.maxParticles = count;
        currencyParticleSystem.Play();
    }

    IEnumerator Start()
    {
        // The wait adds one second after the system's duration before the object is removed.
        yield return new WaitForSeconds(currencyParticleSystem.duration + 1f);
        Destroy(gameObject);
    }
}
