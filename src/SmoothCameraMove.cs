/*
 * Each frame eases the camera's position toward targetPosition and its facing toward targetGaze
 * with Vector3.SmoothDamp, keeping the two velocity fields between frames as the damping state.
 */
using UnityEngine;

/// <summary>
/// Simple smooth camera fly script for cinematic appeal.
/// </summary>
public class SmoothCameraMove : MonoBehaviour
{
    public Vector3 targetPosition;
    public Vector3 targetGaze;

    public float moveSpeed;
    public float rotateSpeed;
    public float smoothTime;

    public Vector3 velocity;
    public Vector3 angularVelocity;

	void Update () 
	{
        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, smoothTime, moveSpeed);
        // The gaze direction is recomputed from the position already moved this frame, and
        // rotateSpeed caps how fast the forward vector may change.
        transform.forward = Vector3.SmoothDamp(transform.forward, (targetGaze - transform.position).normalized, ref angularVelocity, smoothTime, rotateSpeed);
	}
}
