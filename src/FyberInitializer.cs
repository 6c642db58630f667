/*
 * Marks itself to persist across scene loads as soon as it wakes.
 */
using UnityEngine;

public class FyberInitializer : MonoBehaviour
{
	public void Awake()
	{
		GameObject.DontDestroyOnLoad(this);
	}
}
