/*
 * Destroys its own GameObject as soon as it awakes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlayerPointPreviewCamera : MonoBehaviour
{
    private void Awake()
    {
        Destroy(gameObject);
    }
}
