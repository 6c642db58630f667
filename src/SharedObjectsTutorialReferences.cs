using UnityEngine;

/// <summary>
/// The mission scene's holder of objects the tutorial shares between its steps. It registers
/// itself with TutorialManager while it lives, and the tutorial ties its delayed calls to it, so
/// they end with the scene.
/// </summary>
public class SharedObjectsTutorialReferences : MonoBehaviour
{
    private void Awake()
    {
        TutorialManager.SharedObjectsTutorialReferences = this;
    }

    private void OnDestroy()
    {
        if (TutorialManager.SharedObjectsTutorialReferences == this)
        {
            TutorialManager.SharedObjectsTutorialReferences = null;
        }
    }
}
