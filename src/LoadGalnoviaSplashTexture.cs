/*
 * After a 0.1-second delay, picks a splash texture from Resources by exact screen resolution and
 * sizes the UITexture to fit. On destroy it releases the texture and unloads it.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class LoadGalnoviaSplashTexture : MonoBehaviour
{
    public string iPhoneSplashName = string.Empty;
    public string iPadSplashName = string.Empty;
    public string iPadRetinaSplashName = string.Empty;

    void Start()
    {
        UnityHelpers.Delayed.Call(0.1f, () => {
            UITexture texture = gameObject.GetComponent<UITexture>();

            // 1024×768 is stretched to the full screen instead of shown pixel-perfect.
            if (Screen.width == 1024 && Screen.height == 768) {
                texture.mainTexture = Resources.Load<Texture>(iPadSplashName);

                texture.width = Screen.width;
                texture.height = Screen.height;
            } else if (Screen.width == 2048 && Screen.height == 1536) {
                texture.mainTexture = Resources.Load<Texture>(iPadRetinaSplashName);
                texture.MakePixelPerfect();
            } else {
                texture.mainTexture = Resources.Load<Texture>(iPhoneSplashName);
                texture.MakePixelPerfect();
            }

            // The 2048×1536 case was made pixel-perfect above and is overridden here to 1024×768
            // widget units.
            if (Screen.width == 2048 && Screen.height == 1536) { //iOS again
                texture.width = 1024;
                texture.height = 768;
            }
        });
    }

    /// <summary>
    /// Clears the texture reference before destroying the component and unloading the asset, so
    /// nothing still points at the texture when it is freed.
    /// </summary>
    void OnDestroy()
    {
        UITexture texture = gameObject.GetComponent<UITexture>();
        Texture t = texture.mainTexture;
        texture.mainTexture = null;
        Destroy(texture);
        Resources.UnloadAsset(t);
        Resources.UnloadUnusedAssets();
    }
}
