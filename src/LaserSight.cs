/*
 * Draws a laser line from this object toward the opponent of enemyShooting, aimed at a point half
 * a unit above the opponent plus a random offset that drifts over time. A coroutine picks a new
 * target offset every 3 seconds, and SetRandomOffset draws it from a wide range, a tight range
 * near the player, or a tight custom-target range, depending on TargetEnemy and HasCustomTarget.
 * Each frame Update eases the current offset toward that target with SmoothDamp, stretches the
 * line past the opponent and cuts it at the first raycast hit.
 */
using UnityEngine;
using System.Collections;

public class LaserSight : MonoBehaviour
{
	public Enemy enemy;
	public EnemyShooting enemyShooting;
	private LineRenderer lineRenderer;
	private Vector3 currentRandomOffset;
	private Vector3 targetRandomOffset;
	private Vector3 randomOffsetChangeVelocity;
	/// <summary>
	/// Backing field for TargetEnemy; the setter also draws a new offset, so switching aim takes
	/// effect at once instead of waiting up to 3 seconds for the coroutine.
	/// </summary>
	private bool targetEnemy;

	private const float changeRandomOffsetInterval = 3f;
	private const float randomOffsetSmooth = 3f;
	private const float targetPlayerSmooth = 1f;
	private const float maxLength = 1.5f;

	/// <summary>
	/// Wide ranges used while not targeting; every axis gets a random sign, so x lands in either
	/// -4..-1 or 1..4.
	/// </summary>
	private Vector3 randomOffsetMin = new Vector3(1f, 0.5f, 1f);
    private Vector3 randomOffsetMax = new Vector3(4f, 2f, 4f);

	/// <summary>
	/// Tight ranges used when aiming at the player; y is never negated here, so the point stays at
	/// or above the head offset.
	/// </summary>
	private Vector3 playerOffsetMin = new Vector3(0f, 0.1f, 0f);
	private Vector3 playerOffsetMax = new Vector3(0.02f, 0.11f, 0.02f);

	private Vector3 customTargetOffsetMin = new Vector3(0f, 1f, 0f);
	private Vector3 customTargetOffsetMax = new Vector3(0.05f, 1.05f, 0.05f);

	private Vector3 headOffset = Vector3.up * 0.5f;

	public bool TargetEnemy {
		get {
			return targetEnemy;
		}
		set {
			targetEnemy = value;
			SetRandomOffset();
		}
	}

	/// <summary>
	/// Returns -1 or 1 with roughly equal odds; it is read anew for each axis, so axes flip
	/// independently.
	/// </summary>
	private int RandomSign {
		get {
			return Random.value > 0.5f ? -1 : 1;
		}
	}

	void Awake()
	{
		lineRenderer = GetComponent<LineRenderer>();
		TargetEnemy = false;
	}

	void OnEnable()
	{
		// Runs again on every enable, because Unity stops an object's coroutines when it is
		// deactivated.
		StartCoroutine(UpdateRandomOffset());
	}

	void Update()
	{
		Transform shootingTransform = enemyShooting.Oponent.transform;

		// If the shootingTransform exists...

        if (shootingTransform != null) {
            Vector3 direction = (shootingTransform.position + headOffset + currentRandomOffset - transform.position).normalized;
            // Length is the distance to the opponent's pivot times 1.5, so an opponent 10 units
            // away gives a 15-unit line when nothing is hit.
            Vector3 endPos = transform.position + direction * (shootingTransform.position - transform.position).magnitude * maxLength;

            if (!enemy.alive) {
                gameObject.SetActive(false);
            }

            RaycastHit hit;
            // The ray has no distance limit, so any hit along the direction becomes the end point,
            // even one farther than the computed length.
            if (Physics.Raycast(transform.position, direction, out hit)) {
                endPos = hit.point;
            }

            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, endPos);

            // The offset settles within about 1 second while targeting and about 3 seconds
            // otherwise.
            currentRandomOffset = Vector3.SmoothDamp(currentRandomOffset, targetRandomOffset, ref randomOffsetChangeVelocity,
                                                     TargetEnemy ? targetPlayerSmooth : randomOffsetSmooth);
        }
	}

	private IEnumerator UpdateRandomOffset()
	{
		while(true) {
			SetRandomOffset();
			yield return new WaitForSeconds(changeRandomOffsetInterval);
		}
	}

	private void SetRandomOffset()
	{
		if(TargetEnemy) {
			if(enemyShooting.HasCustomTarget) {
				targetRandomOffset = new Vector3(Random.Range(customTargetOffsetMin.x, customTargetOffsetMax.x) * RandomSign,
				                                 Random.Range(customTargetOffsetMin.y, customTargetOffsetMax.y),
				                                 Random.Range(customTargetOffsetMin.z, customTargetOffsetMax.z) * RandomSign);
			} else {
				targetRandomOffset = new Vector3(Random.Range(playerOffsetMin.x, playerOffsetMax.x) * RandomSign,
				                                 Random.Range(playerOffsetMin.y, playerOffsetMax.y),
				                                 Random.Range(playerOffsetMin.z, playerOffsetMax.z) * RandomSign);
			}
		} else {
			targetRandomOffset = new Vector3(Random.Range(randomOffsetMin.x, randomOffsetMax.x) * RandomSign,
			                                 Random.Range(randomOffsetMin.y, randomOffsetMax.y) * RandomSign,
			                                 Random.Range(randomOffsetMin.z, randomOffsetMax.z) * RandomSign);
		}
	}
}
