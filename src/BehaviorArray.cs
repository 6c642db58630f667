/*
 * Component exposing a public, serialized array of GameObjects.
 */
using UnityEngine;

public class BehaviorArray : MonoBehaviour {
  public GameObject[] array;
}
