/*
 * Turns this object to face target every frame while a target is assigned.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
	public Transform target;
	public Vector3 offset;
	
	void Update()
	{
		if (target != null)
			transform.LookAt(target);
	}
}
