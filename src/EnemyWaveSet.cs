/*
 * Owns a list of waves. Destroy tears down each wave that still exists, then destroys the set
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyWaveSet : ScriptableObject {
	[HideInInspector]
	[SerializeField]
	public List<EnemyWave> _waves;

	public void Init()
	{
		if(_waves == null) {
			_waves = new List<EnemyWave>();
		}
	}

	public void Destroy()
	{
		foreach(EnemyWave wave in _waves) {
			// Unity's bool conversion skips null and already destroyed waves.
			if(wave) {
				wave.Destroy();
			}
		}
		_waves.Clear();
		GameObject.Destroy(this);
	}	
}
