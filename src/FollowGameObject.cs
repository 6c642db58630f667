using UnityEngine;
/// <summary>
/// Copies the target's position plus offset each frame, without rotation.
/// </summary>
public class FollowGameObject : MonoBehaviour {
	public Transform target;
	public Vector3 offset;
	
	// Update is called once per frame
	public void Update () {
		if (target != null) {
				transform.position = target.position + offset;
		}	
	}
}
