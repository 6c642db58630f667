/*
 * Knocks a hovering board down on its first hit after enabling. It hides the particles, switches
 * physics on, pushes along the shot and sends a target-shot event worth 1 point.
 */
using UnityEngine;

public class HoveringTargetBoard_01 : AbstractTargetBoard
{
	[SerializeField]
	private ParticleSystem _notificationParticles;

	[SerializeField]
	private Rigidbody _rigidBody;

	private int _hitCount;

	public void Awake()
	{
	}

	public void OnEnable()
	{
		_hitCount = 0;
	}

	public override void MakeHit(float damage, Ray ray, Collider collider, Vector3 hitPosition, string shooterID)
	{
		// Only the first hit counts; OnEnable resets the counter.
		if (++_hitCount > 1)
		{
			return;
		}

		if (_notificationParticles != null)
		{
			_notificationParticles.gameObject.SetActive(false);
		}

		_rigidBody.isKinematic = false;
		_rigidBody.useGravity = true;

		_rigidBody.AddForceAtPosition(ray.direction * damage * 50, hitPosition);

		Evt<float, GameObject, string>.Dispatch("AbstractTargetBoard.TARGET_SHOT", 1f, base.gameObject, shooterID);
	}
}
