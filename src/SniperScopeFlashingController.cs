/*
 * Turns a required particle system on and off to show a flashing scope, keeping _isFlashing in
 * step with whether the particles play.
 */
using UnityEngine;

[RequireComponent (typeof (ParticleSystem))]
public class SniperScopeFlashingController : MonoBehaviour {

	private bool _isFlashing;

	private ParticleSystem _particles;

	void Awake() {
		_particles = GetComponent<ParticleSystem> ();
		_isFlashing = false;
		// Starting stopped keeps an emitter set to play on awake from flashing until asked.
		StopFlashing ();

	}

	public void ToggleFlashing(){
		_isFlashing = ! _isFlashing;
		if (_isFlashing) {
			StartFlashing ();
		} else {
			StopFlashing ();
		}
	}

	public void StartFlashing(){
		_isFlashing = true;
		_particles.Play ();
	}

	public void StopFlashing(){
		_isFlashing = false;
		_particles.Stop ();
	}
}
