/*
 * A path point stored as an offset from its owning EnemyPath: Position adds or subtracts the
 * container's world position, and with no container the stored value is used as is. Copy makes a
 * new instance sharing the same command, while Destroy destroys that command along with the point
 * itself.
 */
using UnityEngine;

public class WayPoint : ScriptableObject
{
	public EnemyCommandCustom command;

	public bool isSelected;

	public EnemyPath container;

	public Vector3 position = Vector3.zero;

	private float radiusPrivate = 0.5f;

	public float radius
	{
		get
		{
			return radiusPrivate;
		}
		set
		{
			radiusPrivate = value;
		}
	}

	public Vector3 Position
	{
		get
		{
			return (!(container == null)) ? (container.gameObject.transform.position + position) : position;
		}
		set
		{
			position = ((!(container == null)) ? (value - container.gameObject.transform.position) : value);
		}
	}

	public void Init()
	{
	}

	public void Destroy()
	{
		if ((bool)command)
		{
			command.Destroy();
			command = null;
		}
		Object.Destroy(this);
	}

	public WayPoint Copy()
	{
		WayPoint wayPoint = ScriptableObject.CreateInstance<WayPoint>();
		wayPoint.Init();
		wayPoint.command = command;
		wayPoint.container = container;
		// Set through Position so the copy's offset is derived again from the same container.
		wayPoint.Position = Position;
		wayPoint.radius = radius;
		wayPoint.name = base.name;
		return wayPoint;
	}
}
