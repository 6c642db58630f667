/*
 * Test helper: pressing K plays the "WeaponUpgradeAnim" animator state, and Evt_PlayParticles
 * restarts the assigned particle system.
 */
using UnityEngine;

public class TestParticles : MonoBehaviour
{
    
    [SerializeField]
    private ParticleSystem _ParticleSystem;
    [SerializeField]
    private Animator _Animator;
    
    public void Evt_PlayParticles()
    {
        // Stopping first makes Play start over even if the system is already playing.
        _ParticleSystem.Stop();
        _ParticleSystem.Play();
    }
    
    void Update() {

        if(Input.GetKeyDown(KeyCode.K))
            _Animator.Play("WeaponUpgradeAnim");

    }
}
