/*
 * Each frame turns the object so its forward axis points directly away from the main camera,
 * optionally keeping its x and z angles, and can scale it with camera distance.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
	public bool fixScale;
	public float fixedScale = 1f;
	public bool holdRotationZ = false;

	private Camera _camera;

	private void Start()
	{
		_camera = Camera.main;
	}

	private void Update()
	{
		// Camera.main is looked up again whenever none was found earlier.
		if (_camera == null)
		{
			_camera = Camera.main;
		}

		
		if(holdRotationZ){
			Vector3 currentRotation = transform.localRotation.eulerAngles;
			// The target mirrors the camera through the object: object at (0,0,5) and camera at
			// the origin give a target of (0,0,10).
			transform.LookAt(transform.position * 2.0f - _camera.transform.position);
			Vector3 newRotation = transform.localRotation.eulerAngles;
			newRotation.x = currentRotation.x;
			newRotation.z = currentRotation.z;
			transform.localRotation = Quaternion.Euler(newRotation);

			if(fixScale){
				float distance = (transform.position - _camera.transform.position).magnitude;
				// Scale grows with distance to offset perspective shrinking: fixedScale 1,
				// distance 10 and near plane 0.3 give about 33.3.
				float sFactor = fixedScale * distance / _camera.nearClipPlane;
				transform.localScale = new Vector3 (sFactor, sFactor, sFactor);
			}
		}
		else{
			transform.LookAt(transform.position * 2.0f - _camera.transform.position);
			if(fixScale){
				float distance = (transform.position - _camera.transform.position).magnitude;
				float sFactor = fixedScale * distance / _camera.nearClipPlane;
				transform.localScale = new Vector3 (sFactor, sFactor, sFactor);
			}
		}


	}
}
