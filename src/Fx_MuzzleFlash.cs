using UnityEngine;

/// <summary>
/// Flashes a weapon's muzzle effect for a single shot: the effect's meshes and lights show for a
/// moment at a random roll and its particle systems play once. The owner points muzzleFx at the
/// current weapon's effect and calls SetReferences after each change.
/// </summary>
public class Fx_MuzzleFlash : MonoBehaviour
{
    public GameObject muzzleFx;
    public float flashDuration = 0.05f;
    public bool randomRoll = true;

    private MeshRenderer[] _renderers = new MeshRenderer[0];
    private Light[] _lights = new Light[0];
    private ParticleSystem[] _particles = new ParticleSystem[0];
    private float _timeLeft;

    private void Awake()
    {
        SetReferences();
    }

    /// <summary>Collects the parts of the current muzzleFx and hides them.</summary>
    public void SetReferences()
    {
        SetVisible(false);
        _timeLeft = 0f;
        if (muzzleFx == null)
        {
            _renderers = new MeshRenderer[0];
            _lights = new Light[0];
            _particles = new ParticleSystem[0];
            return;
        }
        _renderers = muzzleFx.GetComponentsInChildren<MeshRenderer>();
        _lights = muzzleFx.GetComponentsInChildren<Light>();
        _particles = muzzleFx.GetComponentsInChildren<ParticleSystem>();
        SetVisible(false);
    }

    public void StartSingleShoot()
    {
        if (muzzleFx == null)
        {
            return;
        }
        if (randomRoll)
        {
            Vector3 euler = muzzleFx.transform.localEulerAngles;
            muzzleFx.transform.localEulerAngles = new Vector3(euler.x, euler.y, Random.Range(0f, 360f));
        }
        SetVisible(true);
        foreach (ParticleSystem particles in _particles)
        {
            if (particles != null)
            {
                particles.Play();
            }
        }
        _timeLeft = flashDuration;
    }

    private void Update()
    {
        if (_timeLeft <= 0f)
        {
            return;
        }
        _timeLeft -= Time.deltaTime;
        if (_timeLeft <= 0f)
        {
            SetVisible(false);
        }
    }

    private void SetVisible(bool visible)
    {
        foreach (MeshRenderer meshRenderer in _renderers)
        {
            if (meshRenderer != null)
            {
                meshRenderer.enabled = visible;
            }
        }
        foreach (Light flashLight in _lights)
        {
            if (flashLight != null)
            {
                flashLight.enabled = visible;
            }
        }
    }
}
