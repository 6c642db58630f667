/*
 * Holds a serialized list of PlayerPoint assets: on Awake each point settles on its random wave,
 * and on destroy each surviving point is destroyed and the list cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class PlayerPath : MonoBehaviour
{
	[SerializeField, HideInInspector]
	public List<PlayerPoint> _points;
	[HideInInspector]
	[SerializeField]
	public bool startingPath;

	public List<PlayerPoint> PlayerPoints
	{
		get
		{
			// Creates the list on first access, so callers never get null.
			return _points ?? (_points = new List<PlayerPoint>());
		}
	}

	void Awake()
	{
		if (_points != null)
		{
			foreach (var playerPoint in _points)
			{
				playerPoint.AwakeWaveSet();
			}
		}
	}

	void OnDestroy()
	{
		if (_points != null && _points.Count > 0)
		{
			foreach (var playerPoint in _points)
			{
				if (playerPoint)
				{
					playerPoint.Destroy();
				}
			}
			_points.Clear();
		}
	}
}
