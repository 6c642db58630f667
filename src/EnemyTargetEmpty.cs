/*
 * Any hit is reported as taken and only emits a burst of particleCount particles when a particle
 * system is set.
 */
using UnityEngine;

public class EnemyTargetEmpty : MortalGameObject
{
    public ParticleSystem particles;
    public int particleCount;

    public override bool TakeDamage(float value, Vector3 hitPosition)
    {
        if (particles != null)
        {
            particles.Emit(particleCount);
        }

        return true;
    }
}
