/*
 * Data holder pairing a prefab reference with a mesh; it has no behaviour.
 */
using UnityEngine;

public class PrefabLink : MonoBehaviour {

    public GameObject prefab;
    public Mesh mesh;
}
