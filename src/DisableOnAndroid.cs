/*
 * Deactivates its GameObject as soon as the component wakes.
 */
using UnityEngine;

public class DisableOnAndroid : MonoBehaviour
{

	private void Awake()
	{
		base.gameObject.SetActive(false);
	}
}
