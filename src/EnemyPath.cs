using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An ordered list of waypoints for one enemy; waypoint positions are relative to this object.
/// </summary>
public class EnemyPath : MonoBehaviour
{
	[SerializeField]
	public List<WayPoint> _points;

	public List<WayPoint> Points
	{
		get
		{
			// Lazily creates the list, though HasSpecificAction and ChangeWaypoints read _points
			// directly and need it set.
			return _points ?? (_points = new List<WayPoint>());
		}
	}

	private void OnDestroy()
	{
		if (_points != null && _points.Count > 0)
		{
			foreach (WayPoint point in _points)
			{
				// Each waypoint asks its command to destroy itself too, which only a cloned command
				// does, so commands shared between paths stay.
				point.Destroy();
			}
			_points.Clear();
		}
	}

	public bool HasSpecificAction(EnemyCommandCustom command)
	{
		foreach (WayPoint point in _points)
		{
			if (point.command == command)
			{
				return true;
			}
		}
		return false;
	}

	public void ChangeWaypoints(EnemyCommandCustom originalCommand, EnemyCommandCustom replacedTo)
	{
		List<WayPoint> list = new List<WayPoint>(_points.Count);
		{
			foreach (WayPoint point in _points)
			{
				// Copies share the command object; replacedTo is assigned as given, not cloned.
				// The old waypoint objects are dropped without Destroy.
				WayPoint wayPoint = point.Copy();
				if (point.command == originalCommand)
				{
					wayPoint.command = replacedTo;
				}
				list.Add(wayPoint);
			}
			_points = list;
		}
	}
}
