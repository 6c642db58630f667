/*
 * Destroys its own GameObject in Start, the first time the component runs.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
	private void Start () 
	{
		Destroy (gameObject);
	}
}
