/*
 * DeleteAll destroys every GameObject that FindObjectsOfType returns, this one included.
 */
using UnityEngine;

public class SwitchToSplashScene : MonoBehaviour {

	void Awake () {
	}
	
	public void DeleteAll()
	{
		var gameObjects =  FindObjectsOfType<GameObject>();
		foreach(var object3D in gameObjects)
		{
			Destroy(object3D);
		}
	}
}
