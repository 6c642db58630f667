/*
 * Singleton holding fixed rings of pre-created, stopped particle instances for four effects. Init
 * creates them under one root object. Each effect keeps a list of transforms and a list of
 * particle systems, filled in the same order, so one index refers to the same instance in both
 * lists. A Get…Particles call advances that effect's index and returns the transform. The matching
 * GetActual…ParticleSystem call returns the system at the same index without advancing it. Callers
 * therefore call Get first and GetActual second to reach the same instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class ParticlesPool : MonoSingleton<ParticlesPool> {

    /// <summary>
    /// Parent of every pooled instance, so the whole pool sits under one object named
    /// ParticlesPool.
    /// </summary>
    private Transform ParticlesPoolRoot;

    public GameObject metalSparkParticlesPrefab;
    public GameObject metalSparkAroundPrefab;
    public GameObject whiteSmokeParticlesPrefab;
    public GameObject woodenSparkParticlesPrefab;

    /// <summary>
    /// The indexes start at 0 but are incremented before use, so the first Get call returns slot 1
    /// and slot 0 comes up last in each cycle.
    /// </summary>
    private int metalSparksIndex = 0;
    private int metalSparksAroundIndex = 0;
    private int whiteSmokeIndex = 0;
    private int woodenSparkIndex = 0;

    private List<Transform> metalSparksParticles = new List<Transform>();
    private List<Transform> metalSparkAroundParticles = new List<Transform>();
    private List<Transform> whiteSmokeParticles = new List<Transform>();
    private List<Transform> woodenSparkParticles = new List<Transform>();

    private List<ParticleSystem> metalSparksParticleSystems = new List<ParticleSystem>();
    private List<ParticleSystem> metalSparksAroundParticleSystems = new List<ParticleSystem>();
    private List<ParticleSystem> whiteSmokeParticleSystems = new List<ParticleSystem>();
    private List<ParticleSystem> woodenSparkParticleSystems = new List<ParticleSystem>();

    /// <summary>
    /// Creates 10 metal sparks, 5 metal sparks around, 10 white smoke and 10 wooden sparks. The
    /// getters index into these lists, so Init has to run before any of them.
    /// </summary>
    public override void Init()
    {
        GameObject particlesPoolRoot = new GameObject();
        ParticlesPoolRoot = particlesPoolRoot.transform;
        ParticlesPoolRoot.name = "ParticlesPool";
        
        //MetalSparks
        for (int i = 0; i < 10; i++)
        {
            GameObject particles = GameObject.Instantiate(metalSparkParticlesPrefab);
            Transform particlesTransform = particles.transform;
            particlesTransform.parent = ParticlesPoolRoot;

            metalSparksParticles.Add(particlesTransform);
            ParticleSystem particleSystem = particles.GetComponent<ParticleSystem>();
            // Each instance is stopped right away, so nothing plays until a caller places it and
            // starts it.
            particleSystem.Stop();
            metalSparksParticleSystems.Add(particleSystem);
        }

        //MetalSparksAround
        for (int i = 0; i < 5; i++)
        {
            GameObject particles = GameObject.Instantiate(metalSparkAroundPrefab);
            Transform particlesTransform = particles.transform;
            particlesTransform.parent = ParticlesPoolRoot;

            metalSparkAroundParticles.Add(particlesTransform);
            ParticleSystem particleSystem = particles.GetComponent<ParticleSystem>();
            particleSystem.Stop();
            metalSparksAroundParticleSystems.Add(particleSystem);
        }

        //WhiteSmoke
        for (int i = 0; i < 10; i++)
        {
            GameObject particles = GameObject.Instantiate(whiteSmokeParticlesPrefab);
            Transform particlesTransform = particles.transform;
            particlesTransform.parent = ParticlesPoolRoot;

            whiteSmokeParticles.Add(particlesTransform);
            ParticleSystem particleSystem = particles.GetComponent<ParticleSystem>();
            particleSystem.Stop();
            whiteSmokeParticleSystems.Add(particleSystem);
        }

        //WoodenSpark
        for (int i = 0; i < 10; i++)
        {
            GameObject particles = GameObject.Instantiate(woodenSparkParticlesPrefab);
            Transform particlesTransform = particles.transform;
            particlesTransform.parent = ParticlesPoolRoot;

            woodenSparkParticles.Add(particlesTransform);
            ParticleSystem particleSystem = particles.GetComponent<ParticleSystem>();
            particleSystem.Stop();
            woodenSparkParticleSystems.Add(particleSystem);
        }
    }

    public Transform GetMetalSparksParticles()
    {
        // Round robin over the pool: with 10 entries, index 9 becomes 10, which wraps to 0. The
        // eleventh request therefore reuses an instance that may still be playing.
        if (++metalSparksIndex >= metalSparksParticles.Count)
            metalSparksIndex = 0;

        return metalSparksParticles[metalSparksIndex];
    }

    public Transform GetWhiteSmokeParticles()
    {
        if (++whiteSmokeIndex >= whiteSmokeParticles.Count)
            whiteSmokeIndex = 0;

        return whiteSmokeParticles[whiteSmokeIndex];
    }

    public Transform GetMetalSparksAroundParticles()
    {
        // This ring holds only 5 instances, so it wraps after 5 requests.
        if (++metalSparksAroundIndex >= metalSparkAroundParticles.Count)
            metalSparksAroundIndex = 0;

        return metalSparkAroundParticles[metalSparksAroundIndex];
    }

    public Transform GetWoodenSparksParticles()
    {
        if (++woodenSparkIndex >= woodenSparkParticles.Count)
            woodenSparkIndex = 0;

        return woodenSparkParticles[woodenSparkIndex];
    }

    /// <summary>
    /// Does not advance the index; before any Get call it returns slot 0.
    /// </summary>
    public ParticleSystem GetActualMetalSparksParticleSystem()
    {
        return metalSparksParticleSystems[metalSparksIndex];
    }

    public ParticleSystem GetActualMetalSparksAroundParticleSystem()
    {
        return metalSparksAroundParticleSystems[metalSparksAroundIndex];
    }

    public ParticleSystem GetActualWhiteSmokeParticleSystem()
    {
        return whiteSmokeParticleSystems[whiteSmokeIndex];
    }

    public ParticleSystem GetActualWoodenSparkParticleSystem()
    {
        return woodenSparkParticleSystems[woodenSparkIndex];
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
