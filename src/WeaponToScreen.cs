/*
 * Produces and caches weapon-skin preview images for NGUI UITextures. A request first tries
 * LoadImagesToTextureComponent, which loads the skin PNG from persistentDataPath plus a per-gun
 * glow PNG shown as a second UITexture one depth below. When the skin PNG is missing,
 * TakeScreenshot renders a dedicated camera into a reusable RenderTexture and writes the skin
 * image to disk, plus the glow image if it is absent. It then loads both through the same path.
 * WeaponPreviewType flags pick the target UITexture, a half-size render and a separate clamped
 * image set, each with its own file-name suffix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class WeaponToScreen : MonoBehaviour
{
	public static WeaponToScreen instance;

	private Texture2D _ScreenShotTexture;

	private RenderTexture newTexture;

	private RenderTexture glowTexture;

	private RenderTexture newTextureSmall;

	private RenderTexture glowTextureSmall;

	/// <summary>
	/// Glow textures already loaded, keyed by gun name plus the size and clamp suffixes, so each
	/// glow PNG is read from disk once per key.
	/// </summary>
	private readonly Dictionary<string, Texture2D> GlowList = new Dictionary<string, Texture2D>();

	private int screenWidth = 1024;

	private int screenHeight = 512;

	private int screenWidthsmall = 512;

	private int screenHeightsmall = 256;

	[SerializeField]
	private Camera _SecondCamera;

	private Texture2D LoadingTexture;

	private Texture2D texToPng;

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			// A second instance destroys itself, so instance keeps pointing at the live one.
			UnityEngine.Object.Destroy(this);
			return;
		}
		// The render targets are allocated once and reused for every shot: 1024x512 and 512x256,
		// ARGB32 with a 24-bit depth buffer.
		newTexture = new RenderTexture(screenWidth, screenHeight, 24, RenderTextureFormat.ARGB32);
		glowTexture = new RenderTexture(screenWidth, screenHeight, 24, RenderTextureFormat.ARGB32);
		newTextureSmall = new RenderTexture(screenWidthsmall, screenHeightsmall, 24, RenderTextureFormat.ARGB32);
		glowTextureSmall = new RenderTexture(screenWidthsmall, screenHeightsmall, 24, RenderTextureFormat.ARGB32);
	}

	/// <summary>
	/// Must run right after LoadImagesToTextureComponent sets _ScreenShotTexture, which is consumed
	/// and cleared here. The glow sits in a second UITexture on the same object, created on first
	/// use and reused afterwards, and sized like the main one.
	/// </summary>
	private void AddGlowUITexture(UITexture tex)
	{
		UITexture[] components = tex.gameObject.GetComponents<UITexture>();
		if (components.Length <= 1)
		{
			UITexture glowUiTexture = tex.gameObject.AddComponent<UITexture>();
			glowUiTexture.mainTexture = _ScreenShotTexture;
			glowUiTexture.depth = tex.depth - 1;
			glowUiTexture.height = tex.height;
			glowUiTexture.width = tex.width;
		}
		else
		{
			UITexture existingGlowUiTexture = components[1];
			existingGlowUiTexture.mainTexture = _ScreenShotTexture;
			existingGlowUiTexture.depth = tex.depth - 1;
			existingGlowUiTexture.height = tex.height;
			existingGlowUiTexture.width = tex.width;
		}
		_ScreenShotTexture = null;
		if (glowTexture != null)
		{
			glowTexture.DiscardContents();
		}
	}

	public bool SetScreenToUiTextureIfExist(Transform screenContainer, string gunName, string skinName, float size, WeaponPreviewType previewType, int textureDepth)
	{
		UITexture uiTexture = GetUiTexture(screenContainer, size, (previewType & WeaponPreviewType.UseCurrentUiTexture) == WeaponPreviewType.UseCurrentUiTexture, textureDepth);
		return LoadImagesToTextureComponent(gunName, skinName, uiTexture, (previewType & WeaponPreviewType.SmallResolution) == WeaponPreviewType.SmallResolution, (previewType & WeaponPreviewType.ClampedScreen) == WeaponPreviewType.ClampedScreen);
	}

	private UITexture GetUiTexture(Transform weaponParent, float size, bool useCurrentUiTexture, int textureDepth = 13, bool isWeapon = true)
	{
		UITexture uiTexture = null;
		WeaponContainerScript weaponContainerScript = weaponParent.parent.GetComponent<WeaponContainerScript>();
		// Built from a 200x100 base: size 1.5 gives 300x150, and non-weapon icons take width equal
		// to height, 150x150. Dimensions and depth are applied only on the container path, not to
		// a reused parent texture.
		int width = (int)(200f * size);
		int height = (int)(100f * size);
		if (!isWeapon)
		{
			width = height;
		}
		// The parent UITexture that is found gets cached on the WeaponContainerScript; a null
		// result is stored too, so the search runs again next time.
		if (useCurrentUiTexture)
		{
			if (weaponContainerScript.CurrentParentUiTexture == null)
			{
				uiTexture = weaponParent.GetComponentInParent<UITexture>();
				weaponContainerScript.CurrentParentUiTexture = uiTexture;
				if (uiTexture == null)
				{
					uiTexture = weaponParent.transform.parent.GetComponent<UITexture>();
					weaponContainerScript.CurrentParentUiTexture = uiTexture;
				}
			}
			else
			{
				uiTexture = weaponContainerScript.CurrentParentUiTexture;
			}
		}
		if (uiTexture == null)
		{
			// A new container is instantiated under weaponParent when none is cached or when
			// weaponParent has no children.
			if (weaponContainerScript.ScreenContainer == null || weaponParent.childCount == 0)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(GunPrefabLoaderToMenuScript.instance.ContainerForWeaponScreen);
				gameObject.transform.SetParent(weaponParent);
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				weaponContainerScript.ScreenContainer = gameObject.GetComponent<UITexture>();
			}
			uiTexture = weaponContainerScript.ScreenContainer;
			uiTexture.SetDimensions(width, height);
			uiTexture.depth = textureDepth;
		}
		return uiTexture;
	}

	public void SetLoadingIcon(Transform weaponParent, string skinName, float size, bool useCurrentUiTexture)
	{
		UITexture uiTexture = GetUiTexture(weaponParent, size, useCurrentUiTexture, 13, false);
		// Clearing the main and glow textures leaves the slot blank while a screenshot is
		// produced.
		uiTexture.mainTexture = null;
		UITexture[] components = uiTexture.GetComponents<UITexture>();
		if (components.Length > 1)
		{
			UITexture glowUiTexture = components[1];
			glowUiTexture.mainTexture = null;
		}
	}

	public IEnumerator TakeScreenshot(Transform weaponParent, string gunName, string skinName, float size, WeaponPreviewType previewType, int textureDepth)
	{
		bool useCurrentUiTexture = (previewType & WeaponPreviewType.UseCurrentUiTexture) == WeaponPreviewType.UseCurrentUiTexture;
		bool smallResolution = (previewType & WeaponPreviewType.SmallResolution) == WeaponPreviewType.SmallResolution;
		bool clampedScreen = (previewType & WeaponPreviewType.ClampedScreen) == WeaponPreviewType.ClampedScreen;
		string smallResolutionPrefix = smallResolution ? "_small" : string.Empty;
		string clampedScreenPrefix = clampedScreen ? "_clamped" : string.Empty;
		UITexture tex = GetUiTexture(weaponParent, size, useCurrentUiTexture, textureDepth);
		if (!LoadImagesToTextureComponent(gunName, skinName, tex, smallResolution, clampedScreen))
		{
			// The camera is enabled and given a frame before rendering. RenderTexture.active is
			// set because SavePNG reads pixels from the active render texture, not from its
			// argument.
			_SecondCamera.gameObject.SetActive(true);
			(smallResolution ? newTextureSmall : newTexture).DiscardContents();
			yield return null;
			_SecondCamera.targetTexture = (smallResolution ? newTextureSmall : newTexture);
			RenderTexture.active = (smallResolution ? newTextureSmall : newTexture);
			_SecondCamera.Render();
			SavePNG(smallResolution ? newTextureSmall : newTexture, skinName + smallResolutionPrefix + clampedScreenPrefix);
			_SecondCamera.RemoveAllCommandBuffers();
			// The glow image is per gun, not per skin, so it is rendered only when no file exists
			// for this gun and suffix combination.
			if (!File.Exists(Path.Combine(Application.persistentDataPath, gunName + smallResolutionPrefix + clampedScreenPrefix + "_glow.png")))
			{
				_SecondCamera.targetTexture = (smallResolution ? glowTextureSmall : glowTexture);
				(smallResolution ? glowTextureSmall : glowTexture).DiscardContents();
				RenderTexture.active = (smallResolution ? glowTextureSmall : glowTexture);
				GlowRenderer.Instance.RenderGlow(smallResolution ? glowTextureSmall : glowTexture, _SecondCamera, 2, 4, 0.6f, 1f);
				_SecondCamera.Render();
				SavePNG(smallResolution ? glowTextureSmall : glowTexture, gunName + smallResolutionPrefix + clampedScreenPrefix + "_glow");
			}
			_SecondCamera.gameObject.SetActive(false);
			// Reloads from the files just written, so fresh and cached previews end up on the same
			// path.
			LoadImagesToTextureComponent(gunName, skinName, tex, smallResolution, clampedScreen);
			(smallResolution ? newTextureSmall : newTexture).DiscardContents();
			RenderTexture.active = null;
			_SecondCamera.targetTexture = null;
		}
		weaponParent.parent.GetComponent<WeaponContainerScript>().IsScreenCreated = true;
		GunPrefabLoaderToMenuScript.instance.ScreenCreated(clampedScreen);
	}

	private bool LoadImagesToTextureComponent(string gunName, string skinName, UITexture component, bool smallResolution, bool clampedScreen)
	{
		string smallSuffix = smallResolution ? "_small" : string.Empty;
		string clampedSuffix = clampedScreen ? "_clamped" : string.Empty;
		// Returns false only when the skin PNG is missing. Otherwise the glow is taken from
		// GlowList or loaded, without its own existence check.
		if (File.Exists(Path.Combine(Application.persistentDataPath, skinName + smallSuffix + clampedSuffix + ".png")))
		{
			component.mainTexture = LoadPNG(Path.Combine(Application.persistentDataPath, skinName + smallSuffix + clampedSuffix + ".png"));
			if (!GlowList.TryGetValue(gunName + smallSuffix + clampedSuffix, out _ScreenShotTexture))
			{
				_ScreenShotTexture = LoadPNG(Path.Combine(Application.persistentDataPath, gunName + smallSuffix + clampedSuffix + "_glow.png"));
				GlowList.Add(gunName + smallSuffix + clampedSuffix, _ScreenShotTexture);
			}
			AddGlowUITexture(component);
			return true;
		}
		return false;
	}

	public Texture2D LoadPNG(string filePath)
	{
		if (File.Exists(filePath))
		{
			LoadingTexture = null;
			byte[] bytes = File.ReadAllBytes(filePath);
			// LoadImage resizes the 1x1 texture to the image's size. When the file is missing,
			// nothing is loaded and the texture from the previous call, or null, is returned.
			LoadingTexture = new Texture2D(1, 1);
			LoadingTexture.LoadImage(bytes);
			LoadingTexture.Compress(highQuality: true);
			bytes = null;
		}
		return LoadingTexture;
	}

	public void SavePNG(RenderTexture newTexture, string screenName)
	{
		// ReadPixels copies from RenderTexture.active, so the caller must already have made the
		// passed texture active. The temporary texture is destroyed after encoding.
		texToPng = new Texture2D(newTexture.width, newTexture.height);
		texToPng.ReadPixels(new Rect(0f, 0f, newTexture.width, newTexture.height), 0, 0);
		string path = Path.Combine(Application.persistentDataPath, screenName + ".png");
		File.WriteAllBytes(path, texToPng.EncodeToPNG());
		UnityEngine.Object.Destroy(texToPng);
		newTexture.DiscardContents();
	}
}
