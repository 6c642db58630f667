/*
 * Destroys the GameObject once its ParticleSystem, fetched in Start, is no longer alive, checking
 * every frame.
 */
using UnityEngine;

public class AutoRemoveParticleSystem : MonoBehaviour 
{
	private ParticleSystem _particleSystem;
	public void Start () 
	{
		_particleSystem = GetComponent<ParticleSystem>();
	}
	
	public void Update () 
	{
		if(!_particleSystem.IsAlive())
		{
			Destroy(gameObject);
		}	
	}	
}
