/*
 * Holds a scene name on a component and has no behavior of its own.
 */
using AssetBundles;
using UnityEngine;

public class SceneSelector : MonoBehaviour
{
    public string scene;
}
