/*
 * On Awake, deactivates the object unless activeBuild is OnlyInGame or All and activePlatform is
 * All or Android. Deactivating also refreshes its panel and, if DestroyIfInactive is set, destroys
 * the object.
 */
using UnityEngine;

public class PlatformDependetActiavate : MonoBehaviour {

    public ActiveBuild activeBuild;
    public ActivePlatform activePlatform;

    public bool DestroyIfInactive;

    void Awake()
    {
        if (activeBuild != ActiveBuild.OnlyInGame && activeBuild != ActiveBuild.All)
        {
            Deactivate();
            return;
        }

        if (activePlatform != ActivePlatform.All && activePlatform != ActivePlatform.Android)
        {
            Deactivate();
            return;
        }
    }

    private void Deactivate()
    {
        gameObject.SetActive(false);
        NGUIHelpers.RefreshPanelForGameObject(gameObject);

        if (DestroyIfInactive)
        {
            Destroy(gameObject);
        }
    }
}
