/// <summary>
/// Simple component for constantly rotating object in local space.
/// </summary>

using UnityEngine;

public class SimpleLocalRotator : MonoBehaviour 
{
	[SerializeField]
    private Vector3 addRotation;

    private void Update()
    {
        // smoothDeltaTime makes addRotation a rate in degrees per second on each axis.
        transform.Rotate(addRotation * Time.smoothDeltaTime);
    }
}
