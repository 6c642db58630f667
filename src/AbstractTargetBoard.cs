/*
 * Base for shootable boards; each subclass handles a hit itself, and the constants name the
 * board-hit events.
 */
using UnityEngine;

public abstract class AbstractTargetBoard : MonoBehaviour
{
	public new struct Events
	{
		public const string TARGET_SHOT = "AbstractTargetBoard.TARGET_SHOT";

		public const string TARGET_WILL_BE_SHOT = "AbstractTargetBoard.WILL_BE_TARGET_SHOT";
	}

	public abstract void MakeHit(float damage, Ray ray, Collider collider, Vector3 hitPosition, string shooterID);
}
