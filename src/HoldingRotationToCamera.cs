/*
 * Turns the object about the vertical axis to face a target. The target is the opponent head from
 * EnemyShooting when that component is present, and otherwise the object tagged MainCamera.
 */
using UnityEngine;

public class HoldingRotationToCamera : MonoBehaviour
{
	public bool forceRotate = false;

	private Vector3 prevPlayerPos = Vector3.zero;
	private Transform target;

	private Enemy enemy;

	void Start()
	{
		EnemyShooting enemyShooting = GetComponent<EnemyShooting>();
		enemy = GetComponent<Enemy>();
		if(enemyShooting != null)
		{
			target = enemyShooting.OponentHead.transform;
		}
		else
		{
			target = GameObject.FindGameObjectWithTag("MainCamera").transform;
		}
	}

	void Update()
	{
		// prevPlayerPos only updates after a turn, so small moves add up. Two moves of 0.15 give a
		// distance of 0.3 on the second one, which triggers the turn.
		if (forceRotate == false && (target.position - prevPlayerPos).magnitude < 0.2f )
        {
            return;
        }
		if (enemy != null && enemy.alive == false)
			return;

        Vector3 look = target.position - transform.position;
        // Zeroing y keeps the rotation to yaw only.
        look.y = 0.0f;
        transform.rotation = Quaternion.LookRotation(look);
	    prevPlayerPos = target.position;
	}
}
