/*
 * Adds target boards to a PvP mission. Each target-shot event credits its points to the shooter's
 * ID, and targets can be sunk below ground and then slid back up.
 */
using UnityEngine;
using UnityHelpers;

public class PvPMissionWithTargets : PvPMissionBehaviour
{
	[SerializeField]
	protected AbstractTargetBoard[] _targets;

	protected override void RegisterEvents()
	{
		base.RegisterEvents();
		Evt<float, GameObject, string>.Register("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);
	}

	protected override void UnregisterEvents()
	{
		base.UnregisterEvents();
		Evt<float, GameObject, string>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);
	}

	protected virtual void OnTargetShot(float points, GameObject target, string shooterID)
	{
		AddPoints(points, shooterID);
	}

	protected void SetTargetUnderGroundLevel(float groundLevel, Transform target)
	{
		// Puts the pivot half the mesh height below groundLevel; for example, ground 0 and
		// extents.y 1.5 give y -1.5.
		target.position = new Vector3(target.position.x, groundLevel - target.GetComponentInChildren<MeshFilter>().mesh.bounds.extents.y, target.position.z);
	}

	protected void ShowTargetFromUnderGround(Transform target, float groundLevel, float duration)
	{
		// The original position is read before sinking so MoveTo can return the target to it.
		Vector3 position = target.position;
		SetTargetUnderGroundLevel(groundLevel, target);
		new MoveTo(position, duration, false).Start(target.gameObject);
	}
}
