/*
 * Deactivates every listed GameObject when this component is disabled.
 */
using UnityEngine;

public class DeactivateOnDisable : MonoBehaviour {
	public GameObject[] objects;

	private void OnDisable()
	{
		foreach (GameObject obj in objects)
		{
			obj.SetActive(false);
		}
	}
}
