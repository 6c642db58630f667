/*
 * Destroys its own GameObject as soon as it wakes; its click handler is empty.
 */
using UnityEngine;

public class DeveloperButtonToggle : MonoBehaviour
{

	private void Awake()
	{
		Destroy(gameObject);
	}

	private void OnClick()
	{
	}
}
