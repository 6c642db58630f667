using UnityEngine;

/// <summary>
/// Mech missile on the minimap.Triggers rotation animation.
/// </summary>
public class MechRpgMissle : MonoBehaviour
{
	public float minRotationSpeed;
	public float maxRotationSpeed;

	private Animator animator;

	private void Start()
	{
		animator = GetComponent<Animator>();
		// Gives each missile its own animator speed so the rotations are not in sync.
		animator.speed = Random.Range(minRotationSpeed, maxRotationSpeed);
	}
}
