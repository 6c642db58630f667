/*
 * Holds a static reference to the most recently awakened instance, set in Awake.
 */
using UnityEngine;


public class CoroutineRunner : MonoBehaviour
{
	public static CoroutineRunner Instance {get; private set;}
    void Awake ()
    {
        Instance = this;
    }
}
