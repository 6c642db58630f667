/*
 * Passes every hit on to another board, so a separate collider object can score for it.
 */
using UnityEngine;

public class TargetBoardHitProxy : AbstractTargetBoard
{
	public AbstractTargetBoard board;

	public override void MakeHit(float damage, Ray ray, Collider collider, Vector3 hitPosition, string shooterID)
	{
		board.MakeHit(damage, ray, collider, hitPosition, shooterID);
	}
}
