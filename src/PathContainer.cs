/*
 * Owns an object's enemy waves and wave sets: Init creates both lists if serialization left them
 * null, and OnDestroy destroys every entry still alive and empties both lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PathContainer : MonoBehaviour
{
	[SerializeField]
	[HideInInspector]
	public List<EnemyWave> _waves;

	[HideInInspector]
	[SerializeField]
	public List<EnemyWaveSet> _sets;

	public void Init()
	{
		if (_waves == null)
		{
			_waves = new List<EnemyWave>();
		}
		if (_sets == null)
		{
			_sets = new List<EnemyWaveSet>();
		}
	}

	private void OnDestroy()
	{
		if (_waves != null && _waves.Count > 0)
		{
			foreach (EnemyWave wave in _waves)
			{
				// The bool cast is Unity's object test, so entries already destroyed elsewhere are
				// skipped instead of destroyed twice.
				if ((bool)wave)
				{
					wave.Destroy();
				}
			}
			_waves.Clear();
		}
		// An empty or missing set list ends here, after the waves were already handled.
		if (_sets == null || _sets.Count <= 0)
		{
			return;
		}
		foreach (EnemyWaveSet waveSet in _sets)
		{
			if ((bool)waveSet)
			{
				waveSet.Destroy();
			}
		}
		_sets.Clear();
	}
}
