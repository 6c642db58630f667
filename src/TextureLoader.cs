using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;

/// <summary>
/// Loads icon textures (weapon icons, rank icons) from their asset bundles, or from Resources when
/// no bundle is named or the bundle does not hold them, keeps them by name and puts them on
/// UITextures, scaled to fit a box and keeping their aspect. A texture is loaded once; later
/// requests wait for that load.
/// </summary>
public class TextureLoader : UnityHelpers.MonoSingleton<TextureLoader>
{
	private const float ALPHA_TWEEN_DURATION = 0.3f;

	private readonly Dictionary<string, Texture> _loadedTextures = new Dictionary<string, Texture>();

	/// <summary>
	/// The texture whose load callback is running; TweenAlphaOnLoaded fades it in.
	/// </summary>
	private UITexture _textureBeingSet;

	public static TextureLoader ActiveInstance { get { return instance; } }

	/// <summary>
	/// Names of the textures being loaded right now.
	/// </summary>
	public List<string> LoadingTextures { get; private set; }

	public override void Init()
	{
		if (LoadingTextures == null)
		{
			LoadingTextures = new List<string>();
		}
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Loads the texture (if not loaded yet) and sets it on the widget, then calls onLoaded.
	/// </summary>
	public void LoadAndSetTexture(UITexture uiTexture, string textureName, string bundleName, int maxWidth, int maxHeight, Action onLoaded = null)
	{
		if (uiTexture == null || string.IsNullOrEmpty(textureName))
		{
			return;
		}
		LoadTexture(textureName, bundleName);
		StartCoroutine(SetWhenLoaded(uiTexture, textureName, maxWidth, maxHeight, onLoaded));
	}

	/// <summary>
	/// Sets a texture loaded earlier (or being loaded) through LoadTexture; one never asked for is
	/// looked up in Resources.
	/// </summary>
	public void SetTexture(UITexture uiTexture, string textureName, int maxWidth, int maxHeight, Action onLoaded = null)
	{
		if (uiTexture == null || string.IsNullOrEmpty(textureName))
		{
			return;
		}
		if (!_loadedTextures.ContainsKey(textureName) && !LoadingTextures.Contains(textureName))
		{
			LoadTexture(textureName, null);
		}
		StartCoroutine(SetWhenLoaded(uiTexture, textureName, maxWidth, maxHeight, onLoaded));
	}

	/// <summary>
	/// Starts loading the texture into the loader, unless it is loaded or loading already.
	/// </summary>
	public void LoadTexture(string textureName, string bundleName)
	{
		if (string.IsNullOrEmpty(textureName) || _loadedTextures.ContainsKey(textureName) || LoadingTextures.Contains(textureName))
		{
			return;
		}
		LoadingTextures.Add(textureName);
		StartCoroutine(LoadTextureCoroutine(textureName, bundleName));
	}

	/// <summary>
	/// Load callback that fades in the texture just set, from transparent to opaque.
	/// </summary>
	public void TweenAlphaOnLoaded()
	{
		if (_textureBeingSet == null)
		{
			return;
		}
		_textureBeingSet.alpha = 0f;
		TweenAlpha.Begin(_textureBeingSet.gameObject, ALPHA_TWEEN_DURATION, 1f);
	}

	private IEnumerator LoadTextureCoroutine(string textureName, string bundleName)
	{
		Texture texture = null;
		if (!string.IsNullOrEmpty(bundleName))
		{
			AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), textureName, typeof(Texture2D));
			if (operation != null)
			{
				yield return new WaitUntil(() => operation.IsDone());
				texture = operation.GetAsset<Texture2D>();
			}
		}
		if (texture == null)
		{
			texture = Resources.Load<Texture2D>(textureName);
		}

		LoadingTextures.Remove(textureName);
		if (texture != null)
		{
			_loadedTextures[textureName] = texture;
		}
		else
		{
			DDebug.LogError("Texture " + textureName + " not found in bundle \"" + bundleName + "\" nor in Resources", LogTags.assetBundles);
		}
	}

	private IEnumerator SetWhenLoaded(UITexture uiTexture, string textureName, int maxWidth, int maxHeight, Action onLoaded)
	{
		while (LoadingTextures.Contains(textureName))
		{
			yield return null;
		}

		Texture texture;
		// The widget may be gone by the time the texture is there.
		if (uiTexture == null || !_loadedTextures.TryGetValue(textureName, out texture))
		{
			yield break;
		}

		uiTexture.mainTexture = texture;
		FitIntoBox(uiTexture, texture, maxWidth, maxHeight);

		if (onLoaded != null)
		{
			_textureBeingSet = uiTexture;
			onLoaded();
			_textureBeingSet = null;
		}
	}

	/// <summary>
	/// Scales the widget to the largest size with the texture's aspect inside maxWidth x
	/// maxHeight; e.g. a 512x256 icon in a 250x150 box gets 250x125.
	/// </summary>
	private static void FitIntoBox(UITexture uiTexture, Texture texture, int maxWidth, int maxHeight)
	{
		if (texture.width <= 0 || texture.height <= 0 || maxWidth <= 0 || maxHeight <= 0)
		{
			return;
		}
		float scale = Mathf.Min((float)maxWidth / texture.width, (float)maxHeight / texture.height);
		uiTexture.width = Mathf.Max(1, Mathf.RoundToInt(texture.width * scale));
		uiTexture.height = Mathf.Max(1, Mathf.RoundToInt(texture.height * scale));
	}
}
