/*
 * Toggles an overlay decoration, where each "ToggleEnemyDecoration" event alternates between
 * showing and hiding it. Showing loads the prefab from the "resources" asset bundle. It then
 * clones the main and outline cameras to draw only the enemy layer on top, and parents the
 * decoration to the main camera. Hiding fires the animator's "Hide" trigger and destroys the
 * decoration and cameras after destroyDelay. "ChallengeStarted" destroys them at once. The visible
 * flag is the shared state: Show checks it after loading, so toggling off mid-load creates
 * nothing.
 */
using System.Collections;
using AssetBundles;
using UnityEngine;

public class EnemyDecorationController : MonoBehaviour
{
    /// <summary>
    /// Seconds between the Hide trigger and destroying the decoration and its cameras.
    /// </summary>
    const float destroyDelay = 1f;

    public LayerMask enemy;
    public string enemyDecorationPrefab;
    public Camera mainCamera;
    public Camera outlineCamera;
    public float enemyCameraDepth;
    public float enemyCameraFar;

    Camera enemyCamera = null;
    Camera enemyCameraOutline = null;
    EnemyDecoration decoration;

    int hideAnimHash;
    bool visible = false;

    void Start()
    {
        EvtBase<EvtDelegate<string, string>>.Register("ToggleEnemyDecoration", OnShowEnemyDecoration);
        EvtBase<EvtDelegate>.Register("ChallengeStarted", OnMissionStarted);

        hideAnimHash = Animator.StringToHash("Hide");
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate<string, string>>.Unregister("ToggleEnemyDecoration", OnShowEnemyDecoration);
        EvtBase<EvtDelegate>.Unregister("ChallengeStarted", OnMissionStarted);
    }

    void OnShowEnemyDecoration(string header, string dsc)
    {
        if (visible)
        {
            visible = false;
            Hide();
        }
        else
        {
            visible = true;
            StartCoroutine(Show(header, dsc));
        }
    }

    /// <summary>
    /// Destroys immediately with no hide animation, and only when the decoration is currently
    /// toggled on.
    /// </summary>
    void OnMissionStarted()
    {
        if (visible)
        {
            visible = false;
            DestroyDecoration();
        }
    }

    void Hide()
    {
        if (decoration != null)
        {
            var animator = decoration.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger(hideAnimHash);
            }
            else
            {
                DDebug.LogError("There is no animator attached - trigger could not heve been set");
            }
        }
        
        StartCoroutine(DestroyDelay());
    }

    void DestroyDecoration()
    {
        if (decoration != null) Destroy(decoration.gameObject);
        if (enemyCamera != null) Destroy(enemyCamera.gameObject);
        if (enemyCameraOutline != null) Destroy(enemyCameraOutline.gameObject);
    }

    IEnumerator DestroyDelay()
    {
        yield return new WaitForSeconds(destroyDelay);
        DestroyDecoration();
    }

    IEnumerator Show(string header, string description)
    {
        var loadAssetOp = AssetBundleManager.LoadAssetAsync("resources", enemyDecorationPrefab, typeof(GameObject));
        while (!loadAssetOp.IsDone())
        {
            yield return null;
        }
        // Toggled off while the bundle was loading, so no cameras or decoration are created.
        if (!visible)
        {
            yield break;
        }

        enemyCamera = ((GameObject)Instantiate(mainCamera.gameObject, mainCamera.transform.position, mainCamera.transform.rotation)).GetComponent<Camera>();
        // Removed so the clone doesn't add a second audio listener to the scene.
        Destroy(enemyCamera.GetComponent<AudioListener>());
        // Parented so the clone follows the main camera's movement.
        enemyCamera.transform.parent = mainCamera.transform;

        enemyCameraOutline = ((GameObject)Instantiate(outlineCamera.gameObject, outlineCamera.transform.position, outlineCamera.transform.rotation)).GetComponent<Camera>();
        enemyCameraOutline.transform.parent = outlineCamera.transform;
        enemyCameraOutline.cullingMask = enemyCamera.cullingMask = enemy;
        enemyCamera.depth = enemyCameraDepth;
        // Example with enemyCameraDepth 5: the outline camera sits at about 5 and the enemy camera
        // ends at 6 after the increment, so the enemy camera renders last.
        enemyCameraOutline.depth = enemyCamera.depth - Mathf.Epsilon;
        enemyCameraOutline.farClipPlane = enemyCamera.farClipPlane = enemyCameraFar;
        // Clearing only depth draws the enemy layer over what earlier cameras rendered.
        enemyCamera.clearFlags = CameraClearFlags.Depth;
        enemyCamera.depth += 1;
        enemyCameraOutline.clearFlags = CameraClearFlags.Skybox;

        // The asset is read only after IsDone, so it is available here.
        decoration = ((GameObject)Instantiate(loadAssetOp.GetAsset<GameObject>())).GetComponent<EnemyDecoration>();
        decoration.transform.parent = mainCamera.transform;
        decoration.transform.localPosition = Vector3.zero;
        decoration.transform.localRotation = Quaternion.identity;
    }
}
