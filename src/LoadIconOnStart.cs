/*
 * Loads a named texture from a bundle into this object's UITexture through TextureLoader, capped
 * at 250×150.
 */
using UnityEngine;

public class LoadIconOnStart : MonoBehaviour {

    public void LoadTexture(string textureName, string bundleName)
    {
        int maxWidth = 250;
        int maxHeight = 150;
        TextureLoader.ActiveInstance.LoadAndSetTexture(GetComponent<UITexture>(),
            textureName, bundleName, maxWidth, maxHeight);
    }
}
